using System;
using System.Collections.Generic;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Spa.Sit.GroupMembers;
using Xunit;
using Contract = Ellavan.SharePoint.Audit.Services.Interfaces;
using Library = Ellavan.Common.SitLib.GroupMembers;

namespace Security.Tests
{
    /// <summary>
    /// SharePoint group membership for state-in-time (Ellavan.Spa.Sit.GroupMembers over
    /// Ellavan.Common.SitLib.GroupMembers, logging through Ellavan.Spa.Common.Sit.GroupMembers).
    /// </summary>
    // Not run beside other tests: Common.Logging reads its configuration section when the lookup's
    // type starts, and Mono's configuration reader fails when another thread reads at the same time.
    [Collection("AuditCoreData")]
    public class P144SpaGroupMembersTests
    {
        [Fact]
        public void ServiceSideLookupThatCannotReadTheServersDomainFailsAtEndSearch()
        {
            using (var lookup = new GroupMembersPagedAsyncLookup("srv01"))
            {
                var principal = new Contract.PrincipalInfo { LogonName = @"SRV01\Auditors", IsGroup = true };
                var iar = lookup.BeginSearch(new Contract.MemberSearchRequest(principal, 10, null), null, null);

                var error = Assert.ThrowsAny<Exception>(() => lookup.EndSearch(iar));
                Assert.IsType<DllNotFoundException>(AsyncResultException.UnwrapAsyncException(error));
            }
        }

        [Fact]
        public void PagesCrossBetweenContractAndLibraryWithPrincipalsAndContinuationMark()
        {
            var sid = new byte[] { 1, 5, 0, 0, 0, 0, 0, 5, 21, 0, 0, 0 };
            var asked = new Contract.PrincipalInfo { LogonName = @"CONTOSO\Sales", BinarySid = sid, IsGroup = true, IsGroupSecurityEnabled = false };
            var request = RequestAdaper.Adapt(new Contract.MemberSearchRequest(asked, 25, new byte[] { 7 }));

            Assert.Equal(@"CONTOSO\Sales", request.Principal.LogonName);
            Assert.Equal(sid, request.Principal.BinarySid);
            Assert.True(request.Principal.IsGroup);
            Assert.False(request.Principal.IsGroupSecurityEnabled);
            Assert.Equal(25, request.PageSize);
            Assert.Equal(new byte[] { 7 }, request.ContinuationMark);

            var member = new Library.PrincipalInfo { LogonName = @"CONTOSO\ann", DistinguishedName = "CN=Ann,DC=contoso", IsGroup = false };
            member.AdditionalAttributes["mail"] = "ann@contoso.com";
            var page = new Library.MemberSearchResult(request.Principal, new List<Library.PrincipalInfo> { member }, new byte[] { 8 });

            var result = RequestAdaper.Adapt(page);

            Assert.Equal(@"CONTOSO\Sales", result.RequestedPrincipal.LogonName);
            var adapted = Assert.Single(result.Members);
            Assert.Equal("CN=Ann,DC=contoso", adapted.DistinguishedName);
            Assert.False(adapted.IsGroup);
            Assert.Equal(new byte[] { 8 }, result.ContinuationMark);
        }
    }
}
