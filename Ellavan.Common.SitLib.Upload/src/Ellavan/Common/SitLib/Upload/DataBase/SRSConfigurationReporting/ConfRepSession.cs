/*
 * Holds a session id, a date and a ZeroSession flag. There is no constructor, so a new instance
 * has id 0, default(DateTime) as its date and false as its flag until they are set.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
    using System;

    public class ConfRepSession : IConfRepSession
    {
        private long sessionId;

        private DateTime sessionDate;

        private bool zeroSession;

        public long SessionId
        {
            get
            {
                return this.sessionId;
            }

            set
            {
                this.sessionId = value;
            }
        }

        public DateTime SessionDate
        {
            get
            {
                return this.sessionDate;
            }

            set
            {
                this.sessionDate = value;
            }
        }

        public bool ZeroSession
        {
            get
            {
                return this.zeroSession;
            }

            set
            {
                this.zeroSession = value;
            }
        }
     }
}
