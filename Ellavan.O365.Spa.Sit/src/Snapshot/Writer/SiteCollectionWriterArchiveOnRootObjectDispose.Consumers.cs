// Written from its interface and the other half of this partial class: the list consumers, each made after its file's path is reported (CreateConsumerProxy), as SetMetrics does, lost from the file.
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal partial class SiteCollectionWriterArchiveOnRootObjectDispose
    {
        public IDisposableConsumer<int> GetAdministratorsConsumer()
        {
            CheckDisposed();
            return CreateConsumerProxy(this.baseWriter.GetAdministratorsConsumer, this.siteCollectionPath.Administrators);
        }

        public IDisposableConsumer<string> GetSharingDomainAllowListConsumer()
        {
            CheckDisposed();
            return CreateConsumerProxy(this.baseWriter.GetSharingDomainAllowListConsumer, this.siteCollectionPath.SharingDomainAllowList);
        }

        public IDisposableConsumer<string> GetSharingDomainBlockListConsumer()
        {
            CheckDisposed();
            return CreateConsumerProxy(this.baseWriter.GetSharingDomainBlockListConsumer, this.siteCollectionPath.SharingDomainBlockList);
        }

        public IDisposableConsumer<SpoGroup> GetSpoGroupsConsumer()
        {
            CheckDisposed();
            return CreateConsumerProxy(this.baseWriter.GetSpoGroupsConsumer, this.siteCollectionPath.SpoGroup);
        }

        public IDisposableConsumer<SpoObject> GetSpoObjectConsumer()
        {
            CheckDisposed();
            return CreateConsumerProxy(this.baseWriter.GetSpoObjectConsumer, this.siteCollectionPath.SpoObject);
        }

        public IDisposableConsumer<SharingLink> GetSharingLinkConsumer()
        {
            CheckDisposed();
            return CreateConsumerProxy(this.baseWriter.GetSharingLinkConsumer, this.siteCollectionPath.SharingLink);
        }

        public IDisposableConsumer<ObjectsSubtreeInfo> GetObjectsSubtreeInfoConsumer()
        {
            CheckDisposed();
            return CreateConsumerProxy(this.baseWriter.GetObjectsSubtreeInfoConsumer, this.siteCollectionPath.ObjectsSubtreeInfo);
        }

        public IDisposableConsumer<SpoGroupMembership> GetSpoGroupMembershipConsumer()
        {
            CheckDisposed();
            return CreateConsumerProxy(this.baseWriter.GetSpoGroupMembershipConsumer, this.siteCollectionPath.SpoGroupMembership);
        }

        public IDisposableConsumer<SpoGroupPermission> GetSpoGroupPermissionConsumer()
        {
            CheckDisposed();
            return CreateConsumerProxy(this.baseWriter.GetSpoGroupPermissionConsumer, this.siteCollectionPath.SpoGroupPermission);
        }

        public IDisposableConsumer<PrincipalPermission> GetPrincipalPermissionConsumer()
        {
            CheckDisposed();
            return CreateConsumerProxy(this.baseWriter.GetPrincipalPermissionConsumer, this.siteCollectionPath.PrincipalPermission);
        }

        public IDisposableConsumer<SharingLinkMembership> GetSharingLinkMembershipConsumer()
        {
            CheckDisposed();
            return CreateConsumerProxy(this.baseWriter.GetSharingLinkMembershipConsumer, this.siteCollectionPath.SharingLinkMembership);
        }

        public IDisposableConsumer<EffectivePrincipalPermission> GetEffectivePrincipalPermissionsConsumer()
        {
            CheckDisposed();
            return CreateConsumerProxy(this.baseWriter.GetEffectivePrincipalPermissionsConsumer, this.siteCollectionPath.EffectivePricncipalPermission);
        }
    }
}
