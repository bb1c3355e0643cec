/*
 * Decides whether the stored snapshot status is stale and writes a new status after processing.
 * The constructor builds a status settings manager on the repository's snapshots directory. The
 * IsDirty overloads load that status and compare it with either a hash or a snapshot time, and
 * Update saves both values. A missing status or a repository without a latest snapshot always
 * counts as dirty.
 */
using System;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.AicIntegration
{
    public class AicDirtySnapshotValidator : IAicDirtySnapshotValidator
    {
        private AicSnapshotStatusSettingsManager statusSettingsManager;

        private readonly IAicSnapshotRepositoryManager aicSnapshotRepositoryManager;

        public AicDirtySnapshotValidator(IAicSnapshotRepositoryManager aicSnapshotRepositoryManager)
        {
            this.aicSnapshotRepositoryManager = aicSnapshotRepositoryManager;

            // The snapshots directory is read only once here, so the status location stays fixed
            // for the validator's lifetime.
            this.SetStatusSettingsManager(new AicSnapshotStatusSettingsManager(this.GetSnapshotRepositoryManager().GetSnapshotsDirectory()));
        }

        private AicSnapshotStatusSettingsManager GetStatusSettingsManager() => this.statusSettingsManager;

        private void SetStatusSettingsManager(AicSnapshotStatusSettingsManager statusSettingsManager) => this.statusSettingsManager = statusSettingsManager;

        private IAicSnapshotRepositoryManager GetSnapshotRepositoryManager() => this.aicSnapshotRepositoryManager;

        /// <summary>
        /// The result is dirty when no status loads, when there is no latest snapshot, or when the
        /// hashes differ. For example, stored 42 with current 42 gives false, and current 43 gives
        /// true.
        /// </summary>
        public bool IsDirty(long hashCode)
        {
            AicSnapshotStatusSettings snapshotState;

            if (!this.GetStatusSettingsManager().TryLoad(out snapshotState))
                return true;
            if (!this.HasSnapshots())
                return true;

            return this.HashCodesDiffer(hashCode, snapshotState.SnapshotHash);
        }

        public void Update(DateTime timeOfSnapshot, long hashCode) => this.SaveStatus(timeOfSnapshot, hashCode);

        /// <summary>
        /// This overload checks the repository before loading the status. An equal time counts as
        /// clean: only an incoming time strictly later than the stored one returns true.
        /// </summary>
        public bool IsDirty(Ellavan.ADA.Common.Snapshot.SnapshotInformation information)
        {
            if (!this.HasSnapshots())
                return true;

            AicSnapshotStatusSettings snapshotState;

            if (!this.GetStatusSettingsManager().TryLoad(out snapshotState))
                return true;

            return snapshotState.TimeOfSnapshot < information.TimeOfSnapshot;
        }

        /// <summary>
        /// The repository counts as having snapshots whenever GetLatest returns a non-null value.
        /// </summary>
        private bool HasSnapshots() => this.GetSnapshotRepositoryManager().GetLatest() != null;

        /// <summary>
        /// Overwrites the stored status with both values together, so the next IsDirty call, by
        /// hash or by time, compares against this pair.
        /// </summary>
        private void SaveStatus(DateTime timeOfSnapshot, long hashCode)
        {
            AicSnapshotStatusSettings anaysisSettings = new AicSnapshotStatusSettings()
            {
                SnapshotHash = hashCode,
                TimeOfSnapshot = timeOfSnapshot
            };
            this.GetStatusSettingsManager().Save(anaysisSettings);
        }

        private bool HashCodesDiffer(long currentHashCode, long hashCodeInFile) => !currentHashCode.Equals(hashCodeInFile);
    }
}
