/*
 * Turns per-site-collection indexing results into snapshot records: metrics, object subtree
 * clusters, and effective principal permissions. Each one is sent through the site collection
 * writer that the injected ISnapshotWriter returns for the given id. Each overload fetches that
 * writer again, so callers can call them in any order and for any site collection. Clusters and
 * permissions are streamed one element at a time into consumers taken from that writer.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.IndexWriter;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.Tenant;
using Ellavan.O365.Spa.Sit.Snapshot.Writer;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.IndexWriter
{
    internal class SnapshotIndexWriter : IIndexWriter
    {
        private readonly ISnapshotWriter dba;

        public SnapshotIndexWriter(ISnapshotWriter dba)
        {
            // A null writer is rejected at construction, so the Write overloads never need to
            // check it.
            this.dba = Throw.IfNullElseReturn(dba, nameof(dba));
        }

        public void Write(int siteCollectionId, int objectsCount, int principalsCount, int sitesCount, bool isSystemVersion
        )
        {
            // The four values are packaged unchanged into one metrics object and set on the site
            // collection's writer in a single call.
            var siteCollectionMetrics = new SiteCollectionMetrics(objectsCount, principalsCount, sitesCount, isSystemVersion);

            var siteCollectionWriter = dba.GetSiteCollectionSnapshotWriter(siteCollectionId);
            siteCollectionWriter.SetMetrics(siteCollectionMetrics);
        }

        public void Write(int siteCollectionId, IEnumerable<ObjectCluster> objectClusters)
        {
            // The using block disposes the subtree consumer after the last cluster is put, and
            // also when enumeration or Put throws.
            using (var objectsSubtreeInfoConsumer =
                   dba.GetSiteCollectionSnapshotWriter(siteCollectionId).GetObjectsSubtreeInfoConsumer())
            {
                foreach (var objectCluster in objectClusters)
                {
                    // ToArray reads each id sequence once, so the subtree record holds fixed
                    // arrays; an empty cluster member becomes an empty array.
                    var filesId = objectCluster.Files.ToArray();
                    var foldersId = objectCluster.Folders.ToArray();
                    var listItemsId = objectCluster.ListItems.ToArray();
                    var objectsSubtreeInfo =
                        new ObjectsSubtreeInfo(objectCluster.RootId, filesId, foldersId, listItemsId);
                    objectsSubtreeInfoConsumer.Put(objectsSubtreeInfo);
                }
            }
        }

        public void Write(int siteCollectionId, IEnumerable<ObjectPrincipalEffectivePermission> principalEffectivePermissions)
        {
            var effectivePrincipalPermissionsConsumer = dba.GetSiteCollectionSnapshotWriter(siteCollectionId).GetEffectivePrincipalPermissionsConsumer();
            foreach (var principalEffectivePermission in principalEffectivePermissions)
            {
                // Each input permission is copied field by field into the record type the consumer
                // accepts.
                var effectivePrincipalPermission = new EffectivePrincipalPermission(principalEffectivePermission.ObjectId, principalEffectivePermission.PrincipalId, principalEffectivePermission.EffectivePermissions);

                effectivePrincipalPermissionsConsumer.Put(effectivePrincipalPermission);
            }
        }
    }
}
