// Written from its interface and the other half of this partial class: the list consumers of the thread-safe decorator, each the target's consumer wrapped by CreateThreadSafeConsumer, lost from the file.
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal partial class SiteCollectionWriterThreadSafe
    {
        public IDisposableConsumer<int> GetAdministratorsConsumer() => CreateThreadSafeConsumer(_target.GetAdministratorsConsumer());

        public IDisposableConsumer<string> GetSharingDomainAllowListConsumer() => CreateThreadSafeConsumer(_target.GetSharingDomainAllowListConsumer());

        public IDisposableConsumer<string> GetSharingDomainBlockListConsumer() => CreateThreadSafeConsumer(_target.GetSharingDomainBlockListConsumer());

        public IDisposableConsumer<SpoGroup> GetSpoGroupsConsumer() => CreateThreadSafeConsumer(_target.GetSpoGroupsConsumer());

        public IDisposableConsumer<SpoObject> GetSpoObjectConsumer() => CreateThreadSafeConsumer(_target.GetSpoObjectConsumer());

        public IDisposableConsumer<SharingLink> GetSharingLinkConsumer() => CreateThreadSafeConsumer(_target.GetSharingLinkConsumer());

        public IDisposableConsumer<ObjectsSubtreeInfo> GetObjectsSubtreeInfoConsumer() => CreateThreadSafeConsumer(_target.GetObjectsSubtreeInfoConsumer());

        public IDisposableConsumer<SpoGroupMembership> GetSpoGroupMembershipConsumer() => CreateThreadSafeConsumer(_target.GetSpoGroupMembershipConsumer());

        public IDisposableConsumer<SpoGroupPermission> GetSpoGroupPermissionConsumer() => CreateThreadSafeConsumer(_target.GetSpoGroupPermissionConsumer());

        public IDisposableConsumer<PrincipalPermission> GetPrincipalPermissionConsumer() => CreateThreadSafeConsumer(_target.GetPrincipalPermissionConsumer());

        public IDisposableConsumer<SharingLinkMembership> GetSharingLinkMembershipConsumer() => CreateThreadSafeConsumer(_target.GetSharingLinkMembershipConsumer());

        public IDisposableConsumer<EffectivePrincipalPermission> GetEffectivePrincipalPermissionsConsumer() => CreateThreadSafeConsumer(_target.GetEffectivePrincipalPermissionsConsumer());
    }
}
