/*
 * Disposable database manager exposing a settable integer deadlock priority, a version query and
 * an optimize operation.
 */
using System;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public interface IConfDbManager : IDisposable
    {
        int DeadlockPriority { get; set; }
        int GetDbVersion();
        void OptimizeDatabase();
    }
}
