using Ellavan.Spa.Common;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
{
    partial class SnapshotReaderDisposeOnceDecorator : ISnapshotReader
    {
        private readonly ISnapshotReader _snapshotReader;
        private readonly ILockPolicy _lockPolicy;
        /// <summary>
        /// Set once disposal has happened, so that later Dispose calls do not reach the wrapped
        /// reader again; changes to it are meant to go through the lock policy.
        /// </summary>
        private bool _isDisposed;

        public SnapshotReaderDisposeOnceDecorator(ISnapshotReader snapshotReader, ILockPolicy lockPolicy)
        {
            _snapshotReader = Throw.IfNullElseReturn(snapshotReader, nameof(snapshotReader));
            _lockPolicy = Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
        }

        /// <summary>
        /// Reads pass straight through and do not check whether the reader has been disposed.
        /// </summary>
        /// <summary>
        /// Lost from the file; written from its fields: the wrapped reader is disposed once, under
        /// the lock policy, however often this is called.
        /// </summary>
        public void Dispose()
        {
            using (new AutoLock(_lockPolicy))
            {
                if (_isDisposed)
                {
                    return;
                }

                _snapshotReader.Dispose();
                _isDisposed = true;
            }
        }

        public ICommonSnapshotReader GetCommonSnapshotReader() => _snapshotReader.GetCommonSnapshotReader();

        public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId) => _snapshotReader.GetSiteCollectionSnapshotReader(siteCollectionId);
    }
}
