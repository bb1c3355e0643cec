/*
 * Wraps another snapshot reader and lets callers hook code around each of its methods through
 * settable delegates. A before hook runs ahead of the inner call. An after hook receives the
 * reader the inner call returned and may replace it. The dispose hooks run on either side of
 * disposing the wrapped reader, and any hook left unset is skipped.
 */
using System;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
{
    internal class SnapshotReaderDecorator : ISnapshotReader
    {
        private readonly ISnapshotReader _nonNullSnapshotReader;

        public SnapshotReaderDecorator(ISnapshotReader snapshotReader)
        {
            _nonNullSnapshotReader = Throw.IfNullElseReturn(snapshotReader, nameof(snapshotReader));
        }

        #region GetCommonSnapshotReaderImpersonationDecorator

        public Action GetSnapshotReaderBefore { get; set; }
        public Func<ICommonSnapshotReader, ICommonSnapshotReader> GetSnapshotReaderAfter { get; set; }

        public ICommonSnapshotReader GetCommonSnapshotReader()
        {
            GetSnapshotReaderBefore?.Invoke();
            // With no after hook, the null-conditional skips the first inner call, so the inner
            // reader is asked only once. If a hook is set but returns null, the inner reader is
            // asked a second time and that new reader is returned.
            return GetSnapshotReaderAfter?.Invoke(_nonNullSnapshotReader.GetCommonSnapshotReader())
#pragma warning disable S1168 // Empty arrays and collections should be returned instead of null
                ?? _nonNullSnapshotReader.GetCommonSnapshotReader();
#pragma warning restore S1168 // Empty arrays and collections should be returned instead of null
        }

        #endregion

        #region GetSiteCollectionSnapshotReaderDecorator

        public Action<int> GetSiteCollectionSnapshotReaderBefore { get; set; }
        public Func<int, ISiteCollectionSnapshotReader, ISiteCollectionSnapshotReader> GetSiteCollectionSnapshotReaderAfter { get; set; }

        public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId)
        {
            GetSiteCollectionSnapshotReaderBefore?.Invoke(siteCollectionId);
            // Uses the same fallback as the common reader, and the id is passed to both hooks and
            // to each inner call.
            return GetSiteCollectionSnapshotReaderAfter?.Invoke(siteCollectionId, _nonNullSnapshotReader.GetSiteCollectionSnapshotReader(siteCollectionId))
#pragma warning disable S1168 // Empty arrays and collections should be returned instead of null
                ?? _nonNullSnapshotReader.GetSiteCollectionSnapshotReader(siteCollectionId);
#pragma warning restore S1168 // Empty arrays and collections should be returned instead of null
        }

        #endregion

        #region SnapshotReaderDisposeDecorator

        public Action BeforeDispose { get; set; }
        public Action AfterDispose { get; set; }

        public void Dispose()
        {
            BeforeDispose?.Invoke();
            // If the inner Dispose throws, AfterDispose does not run.
            _nonNullSnapshotReader.Dispose();
            AfterDispose?.Invoke();
        }

        #endregion
    }
}
