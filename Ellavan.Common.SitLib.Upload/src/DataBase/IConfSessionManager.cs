/*
 * Disposable session manager: reads the zero session date and the available sessions, deletes the
 * zero session or a given session, updates session names, and holds an int deadlock priority.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public interface IConfSessionManager : IDisposable
    {
        int DeadlockPriority { get; set; }
        DateTime GetZeroSessionDateTime();
        IEnumerable<IConfRepSession> GetAvailableSessionCollection();
        void DeleteZeroSession();
        void DeleteSession(IConfRepSession session);
        void UpdateSessionNames();
    }

}
