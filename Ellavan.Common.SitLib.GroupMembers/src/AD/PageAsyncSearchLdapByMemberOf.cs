// Written from its caller (GroupMembersLookup.SearchDomainLocal / SearchGlobalOrUniversal): the
// class was lost from this assembly. It pages through LdapPageAsyncSearch (AdLookup.cs).
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Globalization;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Common.SitLib.GroupMembers.AdGroup;
using Ellavan.Common.SitLib.GroupMembers.AdUtils;

namespace Ellavan.Common.SitLib.GroupMembers.AD
{
    /// <summary>
    /// Pages through the objects under baseDn that name the group in memberOf, together with the
    /// users whose primary group is the group (they are not listed in memberOf). Each page is a
    /// collection of search result entries.
    /// </summary>
    internal class PageAsyncSearchLdapByMemberOf : IAsyncObject<ICollection<object>>
    {
        private readonly LdapPageAsyncSearch search;

        public PageAsyncSearchLdapByMemberOf(LdapConnection conn, string baseDn, string groupDn, int groupRid, int pageSize, TimeSpan requestTimeout, string[] attributes, Action<Action> impersonationContextRunner)
        {
            string filter = string.Format(CultureInfo.InvariantCulture, "(|(memberOf={0})(primaryGroupID={1}))", AdHelper.EscapeLdapQuery(groupDn), groupRid);
            SearchRequest request = new SearchRequest(baseDn, filter, SearchScope.Subtree, attributes);
            this.search = new LdapPageAsyncSearch(conn, request, pageSize, requestTimeout, impersonationContextRunner);
        }

        public IAsyncResult Begin(AsyncCallback callback, object state)
        {
            return this.search.BeginSearch(callback, state);
        }

        public ICollection<object> End(IAsyncResult iar)
        {
            List<object> result = new List<object>();
            foreach (object entry in this.search.EndSearch(iar))
            {
                result.Add(entry);
            }
            return result;
        }

        public void Abort(IAsyncResult iar)
        {
            this.search.Abort(iar);
        }

        public bool MoreDataAvailable
        {
            get { return this.search.MoreDataAvailable; }
        }
    }
}
