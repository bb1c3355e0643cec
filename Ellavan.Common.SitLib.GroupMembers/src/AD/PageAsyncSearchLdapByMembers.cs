// Written from its caller (GroupMembersLookup.SearchDomainLocal): the class was lost from this
// assembly.
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Globalization;
using Ellavan.Common.SitLib.AsyncUtil.Paging;

namespace Ellavan.Common.SitLib.GroupMembers.AD
{
    /// <summary>
    /// Reads the group's member attribute in ranges (member;range=start-end), one range a page, so
    /// groups larger than the server's value limit are read whole. Each page is a list of member
    /// DNs.
    /// </summary>
    internal class PageAsyncSearchLdapByMembers : PageThreadPooledSearch<string>
    {
        private const string MemberAttribute = "member";
        private const string RangePrefix = "member;range=";

        private readonly LdapConnection conn;
        private readonly string groupDn;
        private readonly Action<Action> impersonationContextRunner;
        private int rangeStart;

        public TimeSpan RequestTimeout { get; set; }

        public PageAsyncSearchLdapByMembers(LdapConnection conn, string groupDn, int pageSize, TimeSpan requestTimeout, Action<Action> impersonationContextRunner) : base(pageSize)
        {
            this.conn = conn;
            this.groupDn = groupDn;
            this.RequestTimeout = requestTimeout;
            this.impersonationContextRunner = impersonationContextRunner;
        }

        protected override ICollection<string> SearchSync(AsyncResult iar)
        {
            List<string> result = new List<string>();
            this.impersonationContextRunner(() =>
            {
                if (iar.Aborted)
                {
                    throw new OperationCanceledException();
                }

                string range = this.PageSize > 0
                    ? string.Format(CultureInfo.InvariantCulture, "{0}{1}-{2}", RangePrefix, this.rangeStart, this.rangeStart + this.PageSize - 1)
                    : string.Format(CultureInfo.InvariantCulture, "{0}{1}-*", RangePrefix, this.rangeStart);
                SearchRequest request = new SearchRequest(this.groupDn, "(objectClass=*)", SearchScope.Base, range);
                SearchResponse response = (SearchResponse) this.conn.SendRequest(request, this.RequestTimeout);

                this.moreDataAvailable = false;
                foreach (SearchResultEntry entry in response.Entries)
                {
                    foreach (string name in entry.Attributes.AttributeNames)
                    {
                        bool ranged = name.StartsWith(RangePrefix, StringComparison.OrdinalIgnoreCase);
                        if (!ranged && !string.Equals(name, MemberAttribute, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        foreach (string member in entry.Attributes[name].GetValues(typeof(string)))
                        {
                            result.Add(member);
                        }

                        // The server names the range it returned; "*" as its end marks the last
                        // one, otherwise the next page starts after it.
                        string end = ranged ? name.Substring(name.LastIndexOf('-') + 1) : "*";
                        if (end != "*")
                        {
                            this.rangeStart = int.Parse(end, CultureInfo.InvariantCulture) + 1;
                            this.moreDataAvailable = true;
                        }
                    }
                }
            });
            return result;
        }
    }
}
