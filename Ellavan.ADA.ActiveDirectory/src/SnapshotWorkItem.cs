/*
 * Wraps Active Directory snapshot collection as a workflow work item. Processing passes the
 * settings' task info and the snapshot information manager to the provider snapshot collector.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;

internal sealed class SnapshotWorkItem : Ellavan.ADA.Workflow.WorkItem
{
    private readonly SnapshotInformationManager snapshotInformationManager;
    private readonly ActiveDirectoryCommonSettings settings;

    public SnapshotWorkItem(ActiveDirectoryCommonSettings settings, SnapshotInformationManager snapshotInformationManager)
    {
        this.snapshotInformationManager = snapshotInformationManager;
        this.settings = settings;
    }

    public override void Process()
    {
        Ellavan.ADA.Workflow.Common.ProviderSnapshotCollector.CollectActiveDirectorySnapshot(settings.TaskInfo, snapshotInformationManager);
    }
}
