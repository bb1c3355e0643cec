/*
 * Wraps Active Directory snapshot collection as a work item that runs with the task info from the
 * given settings.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    internal class ActiveDirectorySnapshotWorkItem : WorkItem
    {
        private readonly SnapshotInformationManager snapshotInformationManager;
        private readonly ActiveDirectoryCommonSettings settings;

        public ActiveDirectorySnapshotWorkItem(ActiveDirectoryCommonSettings settings, SnapshotInformationManager snapshotInformationManager)
        {
            this.snapshotInformationManager = snapshotInformationManager;
            this.settings = settings;
        }

        public override void Process()
        {
            // Collection and recording of the snapshot information are left to
            // ProviderSnapshotCollector with the shared manager.
            ProviderSnapshotCollector.CollectActiveDirectorySnapshot(this.settings.TaskInfo, this.snapshotInformationManager);
        }
    }
}
