namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Holds snapshot information and corresponding snapshot metadata.
    /// </summary>
    public class SnapshotMetadataInfo
    {
        /// <summary>
        /// Both parts are fixed at construction and may be null; nothing here checks them.
        /// </summary>
        private readonly ISnapshotInformation snapshot;
        private readonly SessionMetadata metadata;
        /// <summary>
        /// Constructs snapshot information from snapshot and metadata
        /// </summary>
        public SnapshotMetadataInfo(ISnapshotInformation snapshot, SessionMetadata metadata)
        {
            this.snapshot = snapshot;
            this.metadata = metadata;
        }

        /// <summary>
        /// Snapshot.
        /// </summary>
        public ISnapshotInformation Snapshot
        {
            get { return snapshot; }
        }

        /// <summary>
        /// Metadata.
        /// </summary>
        public SessionMetadata Metadata
        {
            get { return metadata; }
        }
    }
}
