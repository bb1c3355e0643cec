/*
 * Writes risk index output for a site collection through three overloads.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.Tenant;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.IndexWriter
{
    interface IIndexWriter
    {
        /// <summary>
        /// Writes one row per principal, permission and object type id, flagged by whether
        /// permission history records exist.
        /// </summary>
        void Write(int siteCollectionId, int principalId, int permissionId, int objectTypeId,
            bool hasPermissionHistoryRecords);

        /// <summary>
        /// The batch forms take whole sequences: the object clusters passed as needCheckHistory, or
        /// the tenant-level effective permissions.
        /// </summary>
        void Write(int siteCollectionId, IEnumerable<ObjectCluster> needCheckHistory);
        void Write(int siteCollectionId, IEnumerable<ObjectPrincipalEffectivePermission> tenantIndex);
    }
}
