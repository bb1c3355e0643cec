/*
 * Writes one site collection's part of a snapshot, mirroring the site collection reader. Metrics
 * are set directly, and every sequence, from administrator ids to effective permissions, goes
 * through its own disposable consumer.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Common.Consumer;
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    interface ISiteCollectionWriter : IDisposable
    {
        void SetMetrics(SiteCollectionMetrics metrics);
        /// <summary>
        /// Administrators are written as integer ids, matching what the reader returns.
        /// </summary>
        IDisposableConsumer<int> GetAdministratorsConsumer();
        IDisposableConsumer<string> GetSharingDomainAllowListConsumer();
        IDisposableConsumer<string> GetSharingDomainBlockListConsumer();
        IDisposableConsumer<SpoGroup> GetSpoGroupsConsumer();
        IDisposableConsumer<SpoObject> GetSpoObjectConsumer();
        IDisposableConsumer<SharingLink> GetSharingLinkConsumer();
        /// <summary>
        /// Consumer names do not always match the reader's getters, for example ObjectsSubtreeInfo
        /// against GetSubtreeInfos, so pair them by element type.
        /// </summary>
        IDisposableConsumer<ObjectsSubtreeInfo> GetObjectsSubtreeInfoConsumer();
        IDisposableConsumer<SpoGroupMembership> GetSpoGroupMembershipConsumer();
        IDisposableConsumer<SpoGroupPermission> GetSpoGroupPermissionConsumer();
        IDisposableConsumer<PrincipalPermission> GetPrincipalPermissionConsumer();
        IDisposableConsumer<SharingLinkMembership> GetSharingLinkMembershipConsumer();
        IDisposableConsumer<EffectivePrincipalPermission> GetEffectivePrincipalPermissionsConsumer();
    }
}
