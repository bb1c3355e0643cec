/*
 * Carries two results of sharing-link indexing together: the fake email principal memberships and
 * the anonymous links principal permissions. Both are rejected if null at construction and are
 * exposed read-only.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer
{
    internal class SharingLinksIndexingResult
    {
        private readonly IEnumerable<ObjectPrincipalPermission> anonymousLinksPrincipalPermissions;
        private readonly IEnumerable<SpoGroupMembership> fakeEmailPrincipalMemberships;

        public SharingLinksIndexingResult(IEnumerable<SpoGroupMembership> fakeEmailPrincipalMemberships,
            IEnumerable<ObjectPrincipalPermission> anonymousLinksPrincipalPermissions)
        {
            // The sequences are kept as passed in, so a lazy sequence is enumerated only when a
            // caller reads the matching property.
            this.fakeEmailPrincipalMemberships =
                Throw.IfNullElseReturn(fakeEmailPrincipalMemberships, nameof(fakeEmailPrincipalMemberships));

            this.anonymousLinksPrincipalPermissions =
                Throw.IfNullElseReturn(anonymousLinksPrincipalPermissions, nameof(anonymousLinksPrincipalPermissions));
        }

        public IEnumerable<ObjectPrincipalPermission> AnonymousLinksPrincipalPermissions =>
            anonymousLinksPrincipalPermissions;

        public IEnumerable<SpoGroupMembership> FakeEmailPrincipalMemberships => fakeEmailPrincipalMemberships;
    }
}
