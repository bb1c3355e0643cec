using Ellavan.Auditing.Constants;

namespace Ellavan.ADA.ActiveDirectory.Resources
{
    /// <summary>
    /// Values of the AuditCoreHelpers resource the AD workflows read; the .resx is not in the tree.
    /// The AD change subsystem is keyed by the AD audited-system guid (inferred, as SubsystemIDs.AD_Collector_Id).
    /// </summary>
    internal static class AuditCoreHelpersRes
    {
        public const string ActiveDirectoryChangeSubsystem = SubsystemIDs.AD_Collector_Id;
    }

    /// <summary>
    /// Texts of the state-in-time upload's log entries, as their names and format arguments give them
    /// (the .resx is not in the tree).
    /// </summary>
    internal static class Messages
    {
        public const string SitUploadIsDisabled = "State-in-time upload is disabled.";
        public const string SitThreadPriorityToSet = "State-in-time upload: current thread priority ";
        public const string SitThreadPriorityHasSet = "State-in-time upload: thread priority set to ";
        public const string SitCancelledByDcAndScopeId = "State-in-time incremental job of scope {0} is cancelled.";
        public const string SitMigrateStaNameFromGuidToNameErorr = "Failed to migrate the archive name of '{0}' from guid to name: {1}";
        public const string SitRemoveUnusedSessionItemsErorr = "Failed to remove unused session items of '{0}': {1}";
        public const string SitStatisticsError = "Failed to collect state-in-time statistics of '{0}': {1}";
        public const string SitUploaderErorr = "State-in-time upload failed: {0}";
        public const string SqlUploadIssue = "State-in-time data was not uploaded to SQL Server: ";
    }
}
