/*
 * Mutable holder for one database session: a numeric id, the session date and a flag marking the
 * zero session. Deletion fills in only the date.
 */
using System;

namespace Ellavan.Common.SitLib.Management.Database
{
    public class DatabaseSession
    {
        private long sessionId;

        public long SessionId
        {
            get => sessionId;
            set => sessionId = value;
        }

        private DateTime sessionDate;

        public DateTime SessionDate
        {
            get => sessionDate;
            set => sessionDate = value;
        }

        private bool zeroSession;

        public bool ZeroSession
        {
            get => zeroSession;
            set => zeroSession = value;
        }

    }
}
