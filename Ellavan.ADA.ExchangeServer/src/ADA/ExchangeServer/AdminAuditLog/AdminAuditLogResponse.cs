/*
 * Carries one page of search results and whether the search has more to return.
 */
#region Usings

using System.Collections.Generic;

#endregion

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    public class AdminAuditLogResponse
    {
        private List<AdminAuditLogEvent> m_events;
        private bool m_moreData;

        public AdminAuditLogResponse(IEnumerable<AdminAuditLogEvent> events, bool moreData)
        {
            this.MoreData = moreData;
            // Copies the events, so later changes to the source do not reach this response; a null
            // source throws ArgumentNullException.
            m_events = new List<AdminAuditLogEvent>(events);
        }

        public IList<AdminAuditLogEvent> Events
        {
            // Callers get a read-only wrapper and cannot add or remove events.
            get { return m_events.AsReadOnly(); }
        }

        public bool MoreData
        {
            get { return m_moreData; }
            private set { m_moreData = value; }
        }

    }
}
