/*
 * Mutable holder for a session's id, date and ZeroSession flag, with no checks or derived values.
 */
using System;

namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
    public class ConfRepSession : IConfRepSession
    {
        private long mSessionId;
        private DateTime mDate;
        private bool mZeroSession;

        public long SessionId { get => mSessionId; set => mSessionId=value; }
        public DateTime SessionDate { get => mDate; set => mDate=value; }
        public bool ZeroSession { get => mZeroSession; set => mZeroSession=value; }
    }
}
