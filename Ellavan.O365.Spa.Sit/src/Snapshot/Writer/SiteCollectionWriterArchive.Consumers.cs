// Written from its interface (ISiteCollectionWriter) and the other half of this partial class: the
// list consumers of the archive decorator, lost from the file. Each hands out the base writer's
// consumer through CreateConsumerProxy, so that its finished file is copied into the archive at the
// file's path in SiteCollectionPath.
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal partial class SiteCollectionWriterArchive
    {
        public IDisposableConsumer<int> GetAdministratorsConsumer() => CreateConsumerProxy(this.baseWriter.GetAdministratorsConsumer(), this.siteCollectionPath.Administrators);

        public IDisposableConsumer<string> GetSharingDomainAllowListConsumer() => CreateConsumerProxy(this.baseWriter.GetSharingDomainAllowListConsumer(), this.siteCollectionPath.SharingDomainAllowList);

        public IDisposableConsumer<string> GetSharingDomainBlockListConsumer() => CreateConsumerProxy(this.baseWriter.GetSharingDomainBlockListConsumer(), this.siteCollectionPath.SharingDomainBlockList);

        public IDisposableConsumer<SpoGroup> GetSpoGroupsConsumer() => CreateConsumerProxy(this.baseWriter.GetSpoGroupsConsumer(), this.siteCollectionPath.SpoGroup);

        public IDisposableConsumer<SpoObject> GetSpoObjectConsumer() => CreateConsumerProxy(this.baseWriter.GetSpoObjectConsumer(), this.siteCollectionPath.SpoObject);

        public IDisposableConsumer<SharingLink> GetSharingLinkConsumer() => CreateConsumerProxy(this.baseWriter.GetSharingLinkConsumer(), this.siteCollectionPath.SharingLink);

        public IDisposableConsumer<ObjectsSubtreeInfo> GetObjectsSubtreeInfoConsumer() => CreateConsumerProxy(this.baseWriter.GetObjectsSubtreeInfoConsumer(), this.siteCollectionPath.ObjectsSubtreeInfo);

        public IDisposableConsumer<SpoGroupMembership> GetSpoGroupMembershipConsumer() => CreateConsumerProxy(this.baseWriter.GetSpoGroupMembershipConsumer(), this.siteCollectionPath.SpoGroupMembership);

        public IDisposableConsumer<SpoGroupPermission> GetSpoGroupPermissionConsumer() => CreateConsumerProxy(this.baseWriter.GetSpoGroupPermissionConsumer(), this.siteCollectionPath.SpoGroupPermission);

        public IDisposableConsumer<PrincipalPermission> GetPrincipalPermissionConsumer() => CreateConsumerProxy(this.baseWriter.GetPrincipalPermissionConsumer(), this.siteCollectionPath.PrincipalPermission);

        public IDisposableConsumer<SharingLinkMembership> GetSharingLinkMembershipConsumer() => CreateConsumerProxy(this.baseWriter.GetSharingLinkMembershipConsumer(), this.siteCollectionPath.SharingLinkMembership);

        public IDisposableConsumer<EffectivePrincipalPermission> GetEffectivePrincipalPermissionsConsumer() => CreateConsumerProxy(this.baseWriter.GetEffectivePrincipalPermissionsConsumer(), this.siteCollectionPath.EffectivePricncipalPermission);
    }
}
