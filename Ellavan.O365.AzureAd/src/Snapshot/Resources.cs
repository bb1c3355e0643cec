// Added: missing from the tree; written from its callers in this namespace (the snapshot retention
// and temp managers, as Resources.X): their trace texts and the file patterns they list.
namespace Ellavan.O365.AzureAd.Snapshot
{
    internal static class Resources
    {
        /// <summary>Every file or folder; the callers filter the names further.</summary>
        public const string DataFilesPattern = "*";

        /// <summary>
        /// The extension of the snapshot files, also of their copies unpacked to the temp folder
        /// (SnapshotRepositoryManager, SnapshotTempRetentionManager).
        /// </summary>
        public const string FilesReasonFilter = "snapshot";

        /// <summary>The leftover parts of a snapshot being written (AzureAdSnapshotWriter's temporary files).</summary>
        public const string MainSnapshotFilesFilter = "*.tmp";

        public const string CorrectFilesReasonFilter = "Keeping the {0} newest temp snapshot files.";
        public const string Dots = "...";
        public const string ForPath = " for ";
        public const string ForTempPath = " in the temp path ";
        public const string ForRetentionFound = "Found for retention: ";
        public const string CheckingTempFile = "Checking the temp file ";
        public const string TempExistReasonUsing = "Using the temp copy of ";
        public const string FileExist = "The temp file exists, size {0}.";
        public const string FilterFilesOld = "Removing temp files older than ";
        public const string CanNotDecompressMemberships = "Cannot decompress the memberships: ";
        public const string CanNotDecompressTeams = "Cannot decompress the teams: ";
        public const string OldTempFilesRetention = "Temp snapshot files retention started.";
        public const string OldTempFilesRetentionFailed = "Temp snapshot files retention failed: ";
        public const string OldTempFilesRetentionFinished = "Temp snapshot files retention finished.";
        public const string RemovingOldTempFiles = "Removing old temp files.";
        public const string RetentionStart = "Retention started: ";
        public const string RetentionEnd = "Retention finished: ";
        public const string RetentionError = "Retention failed: ";
        public const string RetentionErrorDetails = ". Details: ";
        public const string RetentionTempDirectoriesStart = "Temp directories retention started for the tenant ";
        public const string RetentionTempDirectoriesEnd = "Temp directories retention finished for the tenant ";
        public const string RetentionTempGroupDirectoriesStart = "Temp group directories retention started for the scope item ";
        public const string RetentionTempGroupDirectoriesEnd = "Temp group directories retention finished for the scope item ";
        public const string RetentionTempOldFilesError = "Failed to remove old temp files: ";
        public const string RetentionTempOverCountFilesError = "Failed to remove temp files over the count: ";
        public const string RetenttionSnapshotsStart = "Snapshots retention started.";
        public const string RetenttionSnapshotsEnd = "Snapshots retention finished.";
        public const string ArchiveSubparts = "snapshot archive parts";
        public const string DataFiles = "snapshot data files";
        public const string MembershipsAbandoned = "abandoned membership folders";
        public const string OrphanTeams = "orphan teams folders";
        public const string SnapshotMainFiles = "snapshot files";
    }
}
