// Written from its interface and the other half of this partial class: the list reads of the
// impersonation decorator, lost from the file. Each returns the inner reader's lazy sequence
// decorated so that it is enumerated under the impersonation token (DecorateWithImpersonation).
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.Decorators
{
    internal partial class SiteCollectionReaderImpersonationDecorator
    {
        public IEnumerable<int> GetAdministrators() => DecorateWithImpersonation(metricReader.GetAdministrators());

        public IEnumerable<string> GetSharingDomainAllowList() => DecorateWithImpersonation(metricReader.GetSharingDomainAllowList());

        public IEnumerable<string> GetSharingDomainBlockList() => DecorateWithImpersonation(metricReader.GetSharingDomainBlockList());

        public IEnumerable<SpoGroup> GetSpoGroups() => DecorateWithImpersonation(metricReader.GetSpoGroups());

        public IEnumerable<SpoObject> GetSpoObjects() => DecorateWithImpersonation(metricReader.GetSpoObjects());

        public IEnumerable<SharingLink> GetSharingLinks() => DecorateWithImpersonation(metricReader.GetSharingLinks());

        public IEnumerable<SharingLinkMembership> GetSharingLinkMemberships() => DecorateWithImpersonation(metricReader.GetSharingLinkMemberships());

        public IEnumerable<ObjectsSubtreeInfo> GetSubtreeInfos() => DecorateWithImpersonation(metricReader.GetSubtreeInfos());

        public IEnumerable<SpoGroupMembership> GetSpoGroupMemberships() => DecorateWithImpersonation(metricReader.GetSpoGroupMemberships());

        public IEnumerable<SpoGroupPermission> GetSpoGroupPermissions() => DecorateWithImpersonation(metricReader.GetSpoGroupPermissions());

        public IEnumerable<PrincipalPermission> GetPrincipalPermissions() => DecorateWithImpersonation(metricReader.GetPrincipalPermissions());

        public IEnumerable<EffectivePrincipalPermission> GetEffectivePrincipalPermissions() => DecorateWithImpersonation(metricReader.GetEffectivePrincipalPermissions());
    }
}
