/*
 * Holds two snapshot names and, on first request, builds a SnapshotPairInfo whose entries carry
 * those names and the times parsed from them. Later calls return the cached pair.
 */
namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Provides information about previous and current AD snapshot
    /// </summary>
    public class SnapshotInfoProvider : ISnapshotInfoProvider
    {
        private string previousSnapshotName;
        private string currentSnapshotName;
        /// <summary>
        /// Null until GetSnapshotInfo succeeds; after that it is reused as is.
        /// </summary>
        private SnapshotPairInfo snapshotPairInfo;

        /// <summary>
        /// Public constructor of SnapshotInfoProvider
        /// </summary>
        public SnapshotInfoProvider(string previous, string current)
        {
            previousSnapshotName = previous;
            currentSnapshotName = current;
        }

        /// <summary>
        /// Gets the information about snapshots
        /// </summary>
        public SnapshotPairInfo GetSnapshotInfo()
        {
            // There is no locking, so concurrent first calls may each build a pair.
            if (snapshotPairInfo != null)
                return snapshotPairInfo;

            // If parsing either name throws, nothing is cached and the next call parses again.
            SnapshotInformation prev = new SnapshotInformation
            {
                Name = previousSnapshotName,
                TimeOfSnapshot = ADSnaps_Shared_functions.ParseSnapshotDateTime(previousSnapshotName)
            };

            SnapshotInformation cur = new SnapshotInformation
            {
                Name = currentSnapshotName,
                TimeOfSnapshot = ADSnaps_Shared_functions.ParseSnapshotDateTime(currentSnapshotName)
            };

            snapshotPairInfo = new SnapshotPairInfo(prev, cur);
            return snapshotPairInfo;
        }
    }
}
