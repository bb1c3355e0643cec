/*
 * Wraps another cluster provider and passes on only clusters that hold an object of a type the
 * risk expert marks as risky and that have principals through the lock sets. For each cluster it
 * passes on, it first puts effective permissions into the tenant permissions consumer, pairing the
 * cluster root with each id in the write-lock set. The lock status chooses whether those
 * permissions are View or FullControl. Get is an iterator, so nothing is read or written until the
 * caller enumerates it, and each enumeration runs the inner provider and the writes again.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.Tenant;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.SiteCollection.Decorator
{
    internal class ObjectClusterBuilderFilterDecorator : IProvider<IEnumerable<ObjectCluster>>
    {
        private readonly IProvider<IEnumerable<ObjectCluster>> objectClusterBuilder;
        private readonly IRiskExpert riskExpertFilter;
        /// <summary>
        /// The read-only lock set is looked up by cluster root id. The ids in the write-lock set
        /// become the second id of each written permission.
        /// </summary>
        private readonly HashSet<int> siteCollectionIdsWithReadOnlyLocks;
        private readonly HashSet<int> siteCollectionIdsWithWriteLocks;
        private readonly LockStatus siteCollectionLockStatus;
        private readonly IConsumer<IEnumerable<ObjectPrincipalEffectivePermission>> tenantObjectPermissions;
        private readonly bool forceLockPermissions;

        public ObjectClusterBuilderFilterDecorator(IProvider<IEnumerable<ObjectCluster>> objectClusterBuilder,
            IRiskExpert riskExpertFilter,
            HashSet<int> siteCollectionIdsWithReadOnlyLocks,
            HashSet<int> siteCollectionIdsWithWriteLocks,
            LockStatus siteCollectionLockStatus,
            IConsumer<IEnumerable<ObjectPrincipalEffectivePermission>> tenantObjectPermissions,
            bool forceLockPermissions)
        {
            this.objectClusterBuilder = Throw.IfNullElseReturn(objectClusterBuilder, nameof(objectClusterBuilder));
            this.riskExpertFilter = Throw.IfNullElseReturn(riskExpertFilter, nameof(riskExpertFilter));

            this.siteCollectionIdsWithReadOnlyLocks =
                Throw.IfNullElseReturn(siteCollectionIdsWithReadOnlyLocks, nameof(siteCollectionIdsWithReadOnlyLocks));

            this.siteCollectionIdsWithWriteLocks =
                Throw.IfNullElseReturn(siteCollectionIdsWithWriteLocks, nameof(siteCollectionIdsWithWriteLocks));

            // siteCollectionLockStatus and forceLockPermissions are plain values, so they are
            // stored without null checks.
            this.siteCollectionLockStatus = siteCollectionLockStatus;
            this.forceLockPermissions = forceLockPermissions;
            this.tenantObjectPermissions =
                Throw.IfNullElseReturn(tenantObjectPermissions, nameof(tenantObjectPermissions));
        }

        public IEnumerable<ObjectCluster> Get()
        {
            var objectClusters = objectClusterBuilder.Get();
            // Clusters are checked and written one at a time as they are pulled. If the caller
            // stops enumerating early, later clusters are neither written nor yielded.
            foreach (var objectCluster in objectClusters)
            {
                if (!ObjectClusterIsRiskObjectWithPrincipals(objectCluster))
                {
                    continue;
                }

                // The permissions are put before the cluster is yielded, so they have already
                // reached the consumer when the caller sees the cluster.
                WriteObjectPrincipalEffectivePermissionsInDatabase(objectCluster);

                yield return objectCluster;
            }
        }

        private void WriteObjectPrincipalEffectivePermissionsInDatabase(ObjectCluster objectCluster)
        {
            // A cluster whose root id is in the read-only lock set gets no permissions written
            // unless forceLockPermissions is set. Get still yields that cluster.
            if (siteCollectionIdsWithReadOnlyLocks.Contains(objectCluster.RootId) && !forceLockPermissions)
            {
                return;
            }

            // Select is deferred, so each permission is built when the consumer enumerates the
            // sequence, not here. With an empty write-lock set the consumer receives an empty
            // sequence.
            var principalEffectivePermissions = siteCollectionIdsWithWriteLocks.Select(id =>
            {
                // ReadOnly maps to View; any other lock status maps to FullControl.
                var permissions = siteCollectionLockStatus == LockStatus.ReadOnly
                    ? Permissions.View
                    : Permissions.FullControl;
                return new ObjectPrincipalEffectivePermission(objectCluster.RootId, id, permissions);
            });

            tenantObjectPermissions.Put(principalEffectivePermissions);
        }

        private bool ObjectClusterIsRiskObjectWithPrincipals(ObjectCluster objectCluster)
        {
            // Because && binds tighter than ||, each clause pairs one risk type with a non-empty
            // collection of that kind. For example, if only ListItemFile is a risk type, a cluster
            // with files passes even with no list items, while a cluster with only lists fails.
            var isRiskObject = riskExpertFilter.IsRiskObjectType(SpoObjectType.List) &&
                               objectCluster.Lists.Any() ||
                               riskExpertFilter.IsRiskObjectType(SpoObjectType.ListItem) &&
                               objectCluster.ListItems.Any() ||
                               riskExpertFilter.IsRiskObjectType(SpoObjectType.ListItemFile) &&
                               objectCluster.Files.Any() ||
                               riskExpertFilter.IsRiskObjectType(SpoObjectType.ListItemFolder) &&
                               objectCluster.Folders.Any() ||
                               (riskExpertFilter.IsRiskObjectType(SpoObjectType.Site) &&
                                objectCluster.Sites.Any());

            // Principals count as present when the cluster root is in the read-only lock set or
            // when the write-lock set has any entry at all, whatever the root id.
            var hasPrincipals = siteCollectionIdsWithReadOnlyLocks.Contains(objectCluster.RootId) ||
                                siteCollectionIdsWithWriteLocks.Any();

            return isRiskObject && hasPrincipals;
        }
    }
}
