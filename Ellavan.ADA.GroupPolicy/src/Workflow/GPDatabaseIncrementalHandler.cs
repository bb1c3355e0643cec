/*
 * Applies a batch of Group Policy object changes to the reporting database incrementally. It
 * splits the changes into GUIDs to write and GUIDs to delete, and opens a bulk-copy manager in
 * incremental mode. Under a cross-process sync handle for the Group Policy audited system, it
 * removes the deleted and modified objects first, then writes the added and modified ones from the
 * named snapshot.
 */
using System.Collections.Generic;
using System.Linq;

using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.GroupPolicy.DBReporting;
using Ellavan.ADA.Workflow;
using System.DirectoryServices;
using System.Collections;

using Ellavan.ADA.Common.Logging;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    /// <summary>
    /// Database sink for a change stream; each instance is tied to one settings object and one
    /// snapshot name.
    /// </summary>
    public class GpDatabaseIncrementalHandler : IChangeHandler
    {
        private readonly GroupPolicySettings configuration;
        private readonly string snapshotName;

        public GpDatabaseIncrementalHandler(GroupPolicySettings configuration, string snapshotName)
        {
            this.configuration = configuration;
            this.snapshotName = snapshotName;
        }

              /// <summary>
              /// A null or empty sequence returns before any database work. The sequence is
              /// enumerated three times, and every element must be a GPChangeElem or the foreach
              /// cast throws. Example: Add A, Modify B, Remove C gives write list [A, B] and delete
              /// list [B, C].
              /// </summary>
              public void Process(IEnumerable<IChange> changes)
        {
            if (changes == null || !changes.Any())
                return;

            //get all new and modified GPO for syncing to database

            List<string> bulkCopyGuids = new List<string>();
            foreach (GPChangeElem element in changes)
            {
                if (element.ctChangeType == ChangeType.Modify || element.ctChangeType == ChangeType.Add)
                    bulkCopyGuids.Add(element.strGPOGuid);
            }

            //process data

            List<string> deleteGuids = new List<string>();

            // Modify appears in both lists, so a modified object is deleted and then written again
            // from the snapshot.
            foreach (GPChangeElem element in changes)
            {
                if (element.ctChangeType == ChangeType.Remove || element.ctChangeType == ChangeType.Modify)
                {
                    deleteGuids.Add(element.strGPOGuid);
                }
	        }

            // process data

            var bulkCopyManager = GPSitHelper.CreateBulkCopyManager(
                this.configuration.ReportingSettings, this.configuration.AuditSystemSettings.ContainerName, this.configuration.AuditSystemSettings.ContainerId);

            // Incremental mode is set before any use of the manager.
            bulkCopyManager.IncrementalUpdate = true;

            var sessionSequenceDate = bulkCopyManager.GetZeroSessionDateTime(Ellavan.ADA.Common.ProductInfo.GroupPolicyProductId);

            // The handle is keyed by SQL instance, database and Group Policy audited-system GUID.
            // Concurrent syncs of the same data are therefore serialized, and disposal releases
            // it.
            using (var sitSyncMutex = CommonSitHelper.CreateSitSyncHandle(
                this.configuration.ReportingSettings.SqlServerInstance, this.configuration.ReportingSettings.Database,
                GroupPolicySettings.GroupPolicyAuditedSystemGuid))
            {
                // Waits with no time limit for exclusive access.
                sitSyncMutex.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

                var processor = new SnapshotProcessorGPO(this.configuration.ScopeSettings.Name, bulkCopyManager, null);
                // Every row written in this pass uses the session time read from the manager for
                // the Group Policy product.
                processor.DateTimeSession = sessionSequenceDate;

                // Removals run before the snapshot write, so modified objects are cleared before
                // their new rows are copied in.
                if (deleteGuids != null && deleteGuids.Count > 0)
                    processor.RemoveGPOs(this.configuration.AuditSystemSettings.ContainerName, this.configuration.ScopeSettings.Name, deleteGuids);

                processor.SnapshotToDatabase(this.snapshotName, true, bulkCopyGuids);
            }
        }
    }
}
