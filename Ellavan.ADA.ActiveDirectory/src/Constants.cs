namespace Ellavan.Auditing.Constants
{
    /// <summary>
    /// Subsystem ids of the AD state-in-time jobs. The tree holds no value for them: the ids are
    /// inferred. AD_Collector_Id is the AD audited-system guid (ActiveDirectorySettings), the id the
    /// status folders of the other AD container workflows are keyed by; the SIT names are plain names.
    /// </summary>
    public static class SubsystemIDs
    {
        public const string AD_Collector_Id = "8C63E732-B569-4357-91A6-3F29BB5E35D2";

        public const string ADCollectorSIT = "ADCollectorSIT";

        public const string ADCollectorSIT_Snap = "ADCollectorSIT_Snap";
    }

    /// <summary>
    /// Names of the global wait handles the incremental state-in-time job and the snapshot uploader
    /// share (inferred: the tree holds no value). SinTimeSyncMask: {0} subsystem and instance, {1} scope id.
    /// StateInTimeCancellationTemplate: {0} scope id.
    /// </summary>
    public static class GlobalWaitHandleNames
    {
        public const string SinTimeSyncMask = "SinTimeSync_{0}_{1}";

        public const string StateInTimeCancellationTemplate = "StateInTimeCancellation_{0}";
    }
}

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    /// <summary>
    /// The id ADSitIncrementalHandler keys its state-in-time sync handle by (with the SQL instance and
    /// database). The tree holds no value; this guid is made up here and only has to stay the same.
    /// </summary>
    internal static class ADConstants
    {
        public const string AD_SYNCED_WORKFLOW_GUID = "37740a93-92d2-4b1e-9027-517fbb19c909";
    }
}

/// <summary>
/// The audit system ids ChangeHandlerFactory2 hands to the licence handler: Active Directory's is its
/// audited-system guid (ActiveDirectorySettings).
/// </summary>
internal static class AuditSystemName
{
    public const string ActiveDirectory = Ellavan.Auditing.Constants.SubsystemIDs.AD_Collector_Id;
}

/// <summary>
/// File names AdSummaryDumpsRetention searches the summary dump folders with (inferred: the tree holds
/// no value): every file of every subfolder, and the extension of a dump's companion service file.
/// </summary>
internal static class ADReportUtil
{
    public const string AllFilesInAllSubFolderPattern = "*";
}

internal static class FileExtensions
{
    public const string SummaryDumpsServiceFiles = ".srv";
}

namespace Ellavan.Auditing
{
    /// <summary>
    /// The instance id DirSyncWorkflowExecutor adds to its lock name ("ADDirSyncCollector.{Id}"). The tree
    /// holds no value; like the instance ids of the other AD executors it is a fixed guid, made up here.
    /// </summary>
    internal static class InstanceId
    {
        public const string Id = "C8123EA6-ED57-4291-9F61-AE713C056C98";
    }
}
