/*
 * Defines a named, disposable log sink with one message method per severity from Error to Debug.
 */
using System;


namespace Ellavan.O365.Teams.Common.Logging
{
    public interface ILogWriter : IDisposable
    {
        string Name { get; }

        void Error(string msg);

        void Warning(string msg);

        void Info(string msg);

        void Verbose(string msg);

        void Debug(string msg);
    }
}
