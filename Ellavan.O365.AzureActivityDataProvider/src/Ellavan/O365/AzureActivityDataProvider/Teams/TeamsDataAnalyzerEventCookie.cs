/*
 * Holds two last-written event times, one for Graph events and one for general audit events; both
 * are DateTime.MinValue until set.
 */
using System;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class TeamsDataAnalyzerEventCookie
    {
        private DateTime _msGraphLastEventTimeWritten;
        private DateTime _auditGeneralLastEventTimeWritten;

        public DateTime MsGraphLastEventTimeWritten
        {
            get { return _msGraphLastEventTimeWritten; }
            set { _msGraphLastEventTimeWritten = value; }
        }

        public DateTime AuditGeneralLastEventTimeWritten
        {
            get { return _auditGeneralLastEventTimeWritten; }
            set { _auditGeneralLastEventTimeWritten = value; }
        }
    }
}
