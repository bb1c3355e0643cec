using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.GroupMembers;
using Ellavan.O365.Spa.Sit.GroupMembership;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// SharePoint Online group membership (Ellavan.O365.Spa.Sit.GroupMembership): which encoded claims
    /// are resolved in Azure AD, and the paged member search (GroupMembershipPagedAsyncLookup over
    /// MemberSearchLookup) on a cloud connection that answers Graph requests with canned pages.
    /// </summary>
    public class P125SpaGroupMembershipTests
    {
        private const string Graph = "https://graph.test";

        /// <summary>Answers each GET with the first canned body whose key the URL contains; else 404.</summary>
        private sealed class CannedCloud : ICloudConnection
        {
            private readonly Dictionary<string, string> bodies;
            public readonly List<string> Urls = new List<string>();

            public CannedCloud(Dictionary<string, string> bodies)
            {
                this.bodies = bodies;
            }

            public string ContentType { get; set; }
            public string Tenant => "contoso";
            public string ClientId => "client";

            private WebResponse Answer(string url)
            {
                lock (Urls)
                    Urls.Add(url);
                foreach (var body in bodies)
                    if (url.Contains(body.Key))
                        return new Json(body.Value);
                throw new WebException("not found: " + url);
            }

            public WebResponse Get(string url, IDictionary<string, string> addHeaders, Ellavan.Common.Sit.Cancellation.CancellationToken ct) => Answer(url);

            public IAsyncResult BeginGet(string url, IDictionary<string, string> addHeaders, AsyncCallback callback, object state)
            {
                var done = new Done(url, state);
                callback?.Invoke(done);
                return done;
            }

            public WebResponse End(IAsyncResult iar) => Answer(((Done)iar).Url);
            public IAsyncResult BeginPost(string url, IDictionary<string, string> h, byte[] body, AsyncCallback cb, object state) => throw new NotSupportedException();
            public IAsyncResult BeginPatch(string url, IDictionary<string, string> h, byte[] body, AsyncCallback cb, object state) => throw new NotSupportedException();
            public IAsyncResult BeginDelete(string url, IDictionary<string, string> h, AsyncCallback cb, object state) => throw new NotSupportedException();
            public void Abort(IAsyncResult iar) { }
        }

        private sealed class Done : IAsyncResult
        {
            public Done(string url, object state) { Url = url; AsyncState = state; }
            public string Url { get; }
            public object AsyncState { get; }
            public System.Threading.WaitHandle AsyncWaitHandle { get; } = new System.Threading.ManualResetEvent(true);
            public bool CompletedSynchronously => true;
            public bool IsCompleted => true;
        }

        private sealed class Json : WebResponse
        {
            private readonly byte[] body;
            public Json(string text) { body = Encoding.UTF8.GetBytes(text); }
            public override Stream GetResponseStream() => new MemoryStream(body);
            public override void Close() { }
        }

        private static MemberSearchResult Search(IGroupMembersPagedAsyncLookup lookup, PrincipalInfo pi, AssociatedPrincipalType type, int pageSize, byte[] mark = null)
        {
            return lookup.EndSearch(lookup.BeginSearch(new MemberSearchRequest(pi, type, pageSize, mark), null, null));
        }

        [Fact]
        public void Only_cloud_claims_are_resolved_in_azure_ad()
        {
            // A member claim (forms, membership provider) and a group claim of Azure AD resolve;
            // a Windows claim, a role provider claim and a malformed name do not.
            Assert.True(new ClaimEncodedNameValidator("i:0#.f|membership|anna@contoso.com").IsAzureAdName);
            Assert.True(new ClaimEncodedNameValidator("c:0o.c|federateddirectoryclaimprovider|0b2c1f9e-1111-2222-3333-444455556666").IsAzureAdName);
            Assert.False(new ClaimEncodedNameValidator("i:0#.w|contoso\\anna").IsAzureAdName);
            Assert.False(new ClaimEncodedNameValidator("c:0-.r|rolemanager|admins").IsAzureAdName);

            var plain = new ClaimEncodedNameValidator("anna@contoso.com");
            Assert.False(plain.IsValidEncoding);
            Assert.Throws<ArgumentOutOfRangeException>(() => plain.IsAzureAdName);

            var claim = new ClaimDecoding("i:0#.f|membership|anna@contoso.com");
            Assert.Equal("membership", claim.OriginalIssuer);
            Assert.Equal("anna@contoso.com", claim.ClaimValue);
            Assert.True(claim.IsIdentity);
        }

        [Fact]
        public void Group_members_are_paged_and_mapped_from_graph()
        {
            var cloud = new CannedCloud(new Dictionary<string, string>
            {
                ["groups/g1/members"] = "{\"value\":[" +
                    "{\"@odata.type\":\"#microsoft.graph.user\",\"id\":\"u1\",\"displayName\":\"Guest\",\"userPrincipalName\":\"g#EXT#@contoso.com\",\"userType\":\"Guest\"}," +
                    "{\"@odata.type\":\"#microsoft.graph.user\",\"id\":\"u2\",\"displayName\":\"Anna\",\"userPrincipalName\":\"anna@contoso.com\",\"userType\":\"Member\"," +
                    "\"onPremisesSyncEnabled\":true,\"onPremisesSecurityIdentifier\":\"S-1-5-21-1\",\"onPremisesDomainName\":\"contoso.local\"}," +
                    "{\"@odata.type\":\"#microsoft.graph.group\",\"id\":\"g2\",\"displayName\":\"Dyn\",\"securityEnabled\":true,\"groupTypes\":[\"DynamicMembership\",\"Unified\"]}" +
                    "]}",
                ["directoryObjects/g1"] = "{\"@odata.type\":\"#microsoft.graph.group\",\"id\":\"g1\",\"displayName\":\"Sales\",\"securityEnabled\":true,\"groupTypes\":[]}",
            });
            using (var lookup = new GroupMembershipPagedAsyncLookup(cloud, Graph, new Common.Logging.Simple.NoOpLogger()))
            {
                var asked = new PrincipalInfo { AadObjectId = "g1", ClaimEncodedName = "c:0o.c|federateddirectoryclaimprovider|g1" };
                var first = Search(lookup, asked, AssociatedPrincipalType.Members, 2);

                Assert.Equal("Sales", first.RequestedPrincipal.DisplayName);
                Assert.Equal(GroupClaimType.Group, first.RequestedPrincipal.GroupClaimType);
                // The caller's claim is kept on the resolved principal.
                Assert.Equal(asked.ClaimEncodedName, first.RequestedPrincipal.ClaimEncodedName);
                Assert.Equal(2, first.Members.Count);
                Assert.NotNull(first.ContinuationMark);

                var last = Search(lookup, asked, AssociatedPrincipalType.Members, 2, first.ContinuationMark);
                Assert.Null(last.ContinuationMark);

                var members = first.Members.Concat(last.Members).ToDictionary(m => m.AadObjectId);
                Assert.True(members["u1"].IsExternalIdentity);
                Assert.Null(members["u1"].OnPremiseInfo);
                Assert.False(members["u2"].IsExternalIdentity);
                Assert.Equal("S-1-5-21-1", members["u2"].OnPremiseInfo.Sid);
                Assert.Equal(IdentityPrincipalType.User, members["u2"].IdentityPrincipalType);
                Assert.True(members["g2"].IsGroupClaim);
                Assert.True(members["g2"].IsDynamicGroup);
                Assert.True(members["g2"].IsOffice365Group);

                // A finished search is dropped: its mark is no longer known.
                Assert.Throws<ArgumentOutOfRangeException>(() => Search(lookup, asked, AssociatedPrincipalType.Members, 2, first.ContinuationMark));
            }
        }

        [Fact]
        public void Searches_that_cannot_resolve_end_without_members_or_fail()
        {
            var cloud = new CannedCloud(new Dictionary<string, string>
            {
                ["directoryObjects/r1"] = "{\"@odata.type\":\"#microsoft.graph.directoryRole\",\"id\":\"r1\",\"displayName\":\"Admins\",\"roleTemplateId\":\"t1\"}",
                ["users/anna"] = "{\"id\":\"u2\",\"displayName\":\"Anna\",\"userPrincipalName\":\"anna@contoso.com\",\"userType\":\"Member\"}",
            });
            using (var lookup = new GroupMembershipPagedAsyncLookup(cloud, Graph, new Common.Logging.Simple.NoOpLogger()))
            {
                // A Windows claim is not looked up at all.
                var windows = Search(lookup, new PrincipalInfo { ClaimEncodedName = "i:0#.w|contoso\\anna" }, AssociatedPrincipalType.Members, 5);
                Assert.Empty(windows.Members);
                Assert.Null(windows.ContinuationMark);

                // A user has no members; a role has no owners.
                var user = Search(lookup, new PrincipalInfo { ClaimEncodedName = "i:0#.f|membership|anna@contoso.com" }, AssociatedPrincipalType.Members, 5);
                Assert.Equal("Anna", user.RequestedPrincipal.DisplayName);
                Assert.Empty(user.Members);
                var role = Search(lookup, new PrincipalInfo { AadObjectId = "r1" }, AssociatedPrincipalType.Owners, 5);
                Assert.Equal(GroupClaimType.Role, role.RequestedPrincipal.GroupClaimType);
                Assert.Empty(role.Members);

                // Neither a claim nor an id, or a principal the directory does not know: the search fails.
                Assert.Throws<AsyncResultException>(() => Search(lookup, new PrincipalInfo(), AssociatedPrincipalType.Members, 5));
                var unknown = Assert.Throws<AsyncResultException>(() => Search(lookup, new PrincipalInfo { AadObjectId = "nobody" }, AssociatedPrincipalType.Members, 5));
                Assert.IsType<WebException>(AsyncResultException.UnwrapAsyncException(unknown));
            }
        }

        [Fact]
        public void Team_searcher_reads_its_index_under_the_reader_lock()
        {
            var cloud = new CannedCloud(new Dictionary<string, string>());
            using (var searcher = new TeamSearcher(cloud, Graph, "https://contoso-admin.sharepoint.com", new Common.Logging.Simple.NoOpLogger()))
            {
                var list = searcher.EndGetScList(searcher.BeginGetScList(null, null));
                Assert.Empty(list);
                searcher.EndSearch(searcher.BeginSearch(new ITeamQuery[0], null, null));
            }
        }

        [Fact]
        public void Team_search_ends_through_the_interface()
        {
            using (var searcher = new TeamSearcher(new CannedCloud(new Dictionary<string, string>()), Graph, "https://contoso-admin.sharepoint.com", new Common.Logging.Simple.NoOpLogger()))
            {
                ITeamSearcher teams = searcher;
                teams.EndSearch(teams.BeginSearch(new ITeamQuery[0], null, null));
            }
        }
    }
}
