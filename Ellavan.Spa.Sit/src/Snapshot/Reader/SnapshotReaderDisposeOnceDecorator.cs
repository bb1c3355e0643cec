namespace Ellavan.Spa.Sit.Snapshot.Reader
{
    /// <summary>
    /// Wraps a reader together with a lock policy and a disposed flag. The getters pass straight
    /// through to the wrapped reader.
    /// </summary>
    internal class SnapshotReaderDisposeOnceDecorator : ISnapshotReader
    {
        private readonly ISnapshotReader _snapshotReader;
        private readonly Ellavan.Common.Sit.LockPolicy.ILockPolicy _lockPolicy;
        /// <summary>
        /// Records whether the wrapped reader has been released, for use under the lock policy.
        /// </summary>
        private bool _isReaderDisposed;

        /// <summary>
        /// The form the snapshot Factory calls (one wrapper per holder): the wrapper guards its own
        /// disposed flag with a lock of its own.
        /// </summary>
        public SnapshotReaderDisposeOnceDecorator(ISnapshotReader snapshotReader)
            : this(snapshotReader, new MonitorResourceLock())
        {
        }

        public SnapshotReaderDisposeOnceDecorator(ISnapshotReader snapshotReader, Ellavan.Common.Sit.LockPolicy.ILockPolicy lockPolicy)
        {
            _snapshotReader = Ellavan.Common.Sit.Throw.IfNullElseReturn(snapshotReader, nameof(snapshotReader));
            _lockPolicy = Ellavan.Common.Sit.Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
        }

        /// <summary>
        /// Lost from the file; written from its fields: the wrapped reader is disposed once, under
        /// the lock policy, however often this is called.
        /// </summary>
        public void Dispose()
        {
            using (new AutoLock(_lockPolicy))
            {
                if (_isReaderDisposed)
                {
                    return;
                }

                _snapshotReader.Dispose();
                _isReaderDisposed = true;
            }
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
