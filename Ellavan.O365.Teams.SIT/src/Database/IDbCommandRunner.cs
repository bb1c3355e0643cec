/*
 * Runs a script, or a parameterized command whose result comes back as type T; disposable.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Ellavan.O365.Teams.SIT.Database
{
    public interface IDbCommandRunner : IDisposable
    {
        void PerformOperation(string script);
        T Run<T>(string commandText, CommandType commandType, List<DbParam> dbParams, bool useDefaultIfOutputNull = false);
    }
}
