using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common.EventFileEngine
{
    public class EventLogUserFilter : IEventLogManager
    {
        private IOmitContainer m_omitUsersContainer;
        private IEventLogManager m_underlyingManager;

        public EventLogUserFilter( String domainName, IEventLogManager manager )
        {
            // The omit list is loaded once at construction, so changes made later are not seen by
            // this instance.
            m_omitUsersContainer = new ListContainersLoader( domainName, null ).OmitUserContainer();
            m_underlyingManager = manager;
        }

        public IEnumerable<ELEntry> GetEntries()
        {
            // With no underlying manager the result is simply empty.
            if (m_underlyingManager != null)
            {
                foreach (var record in m_underlyingManager.GetEntries())
                {
                    if (m_omitUsersContainer.Contains(GetRecordUser(record)))
                    {
                        continue;
                    }

                    yield return record;
                }
            }
        }

        // Letter case is ignored when the user is checked against the contents of the
        // omitted users container (see GetEntries() above), so the user name is
        // normalized by capitalization here.
        private static String GetRecordUser(ELEntry entry)
        {
            // Unescaping runs before capitalization, on the combined domain and user string.
            return AD_Utils.GetEllaVanCapitalizedUserName(CharacterEscaper.UnescapeString(String.Format(@"{0}\{1}", entry.m_domain, entry.m_user)));

        }
    }
}
