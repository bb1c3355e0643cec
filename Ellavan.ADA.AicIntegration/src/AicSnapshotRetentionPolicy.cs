/*
 * Deletes old files from the AIC snapshots folder in two passes. Snapshot files go through
 * UsingSafeRetention, which keeps the newest snapshot, while temp files are deleted directly. Both
 * passes use the same folder, retention period in days and file-name date parser. RetentionHelper
 * decides which files count as old.
 */
namespace Ellavan.ADA.AicIntegration
{
    using System.Diagnostics;

    using Ellavan.ADA.Common;
    using Ellavan.ADA.Common.Repository;
    using Ellavan.ADA.Common.Snapshot;
    using Ellavan.Common.Services.IO;

    internal class AicSnapshotRetentionPolicy : RepositoryRetentionPolicy
    {
        private readonly IAicSnapshotRepositoryManager aicSnapshotRepositoryManager;

        private RetentionHelper retentionHelper = new RetentionHelper();

        public AicSnapshotRetentionPolicy(
            Repository repository,
            int retentionPeriodInDays,
            IAicSnapshotRepositoryManager aicSnapshotRepositoryManager) : base(repository, retentionPeriodInDays)
        {
            this.aicSnapshotRepositoryManager = aicSnapshotRepositoryManager;
        }

        private IAicSnapshotRepositoryManager AicSnapshotRepositoryManager
        {
            get { return this.aicSnapshotRepositoryManager; }
        }

        public override void PerformRetentionCore()
        {
            Trace.TraceInformation($"Started Instant Cost Calculator repository containers retention");

            // clean files in snapshots folder
            retentionHelper.PerformFileRetention(
                directory: this.AicSnapshotRepositoryManager.GetSnapshotsDirectory(),
                searchPattern: AicIntegration.AicSnapshotRepositoryManager.AicFileExtensionTemplate,
                days: this.RetentionPeriod,
                fileParser: ADSnaps_Shared_functions.TryParseSnapshotDateTime,
                retentionAction: this.UsingSafeRetention);

            // Temp files have no latest-snapshot guard, so any file this pass selects is deleted.
            retentionHelper.PerformFileRetention(
                directory: this.AicSnapshotRepositoryManager.GetSnapshotsDirectory(),
                searchPattern: AicIntegration.AicSnapshotRepositoryManager.TempFileExtensionTemplate,
                days: this.RetentionPeriod,
                fileParser: ADSnaps_Shared_functions.TryParseSnapshotDateTime,
                retentionAction: FileHelper.DeleteFileSafe);
        }

        private void UsingSafeRetention(string file)
        {
            // The latest snapshot is looked up again for each file, so only the file that is
            // newest at that moment is protected.
            SnapshotInformation latestSnap = this.AicSnapshotRepositoryManager.GetLatest();
            // Without a known latest snapshot, no snapshot file is removed in this pass, for
            // example when the folder is missing.
            if (latestSnap == null)
            {
                Trace.TraceWarning(
                    "Cannot process the retention: Cannot find the the most recent snapshot information in " +
                    this.AicSnapshotRepositoryManager.GetSnapshotsDirectory() + " ");
                return;
            }

            // The snapshot name and the file path are compared without regard to case.
            if (latestSnap.Name.EqualsCaseInsensitive(file))
            {
                // do not remove the latest file
                return;
            }

            FileHelper.DeleteFileSafe(file);
        }
    }
}
