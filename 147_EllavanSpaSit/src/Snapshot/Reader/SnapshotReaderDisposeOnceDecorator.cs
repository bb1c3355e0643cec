namespace Ellavan.Spa.Sit.Snapshot.Reader
{
    /// <summary>
    /// Wraps a reader together with a lock policy and a disposed flag. The getters pass straight
    /// through to the wrapped reader.
    /// </summary>
    internal class SnapshotReaderDisposeOnceDecorator : ISnapshotReader
    {
        private readonly ISnapshotReader _snapshotReader;
        private readonly Common.ILockPolicy _lockPolicy;
        /// <summary>
        /// Records whether the wrapped reader has been released, for use under the lock policy.
        /// </summary>
        private bool _isReaderDisposed;

        public SnapshotReaderDisposeOnceDecorator(ISnapshotReader snapshotReader, Common.ILockPolicy lockPolicy)
        {
            _snapshotReader = Common.Throw.IfNullElseReturn(snapshotReader, nameof(snapshotReader));
            _lockPolicy = Common.Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
        }

        #region ISnapshotReader Members

        public ICommonSnapshotReader GetCommonSnapshotReader()
        {
            return _snapshotReader.GetCommonSnapshotReader();
        }


        public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId)
        {
            return _snapshotReader.GetSiteCollectionSnapshotReader(siteCollectionId);
        }
        #endregion
    }
}
