/*
 * Wraps another snapshot reader and sends each of its three operations through a settable delegate
 * that receives the wrapped reader, so callers can intercept or replace reads and disposal. The
 * private constructor installs pass-through delegates. The public constructor chains to it first
 * and then stores the target.
 */
using System;
using Ellavan.Spa.Common;


namespace Ellavan.Spa.Sit.Snapshot.Reader
{

    internal class SnapshotReaderProxy : ISnapshotReader
    {

        #region Constructors

        public SnapshotReaderProxy(ISnapshotReader aSnapshotReader) : this()
        {
            // The stored reader is the first argument of every delegate call below, whether the
            // delegate is the default or a replacement.
            _SnapshotReader = Throw.IfNullElseReturn(aSnapshotReader, nameof(aSnapshotReader));
        }

        private SnapshotReaderProxy()
        {
            GetCommonSnapshotReaderProxy = aSnapshotReader => aSnapshotReader.GetCommonSnapshotReader();
            GetSiteCollectionSnapshotReaderProxy = (aSnapshotReader, aSiteCollectionIndex) => aSnapshotReader.GetSiteCollectionSnapshotReader(aSiteCollectionIndex);
            DisposeProxy = aSnapshotReader => aSnapshotReader.Dispose();
        }

        #endregion

        #region ISnapshotReader

        public Func<ISnapshotReader, ICommonSnapshotReader> GetCommonSnapshotReaderProxy { get; set; }

        public ICommonSnapshotReader GetCommonSnapshotReader()
        {
            // Copying to a local means the null check and the call use the same delegate even if
            // the property is reassigned in between.
            var wDelegate = GetCommonSnapshotReaderProxy;
            // Only this operation tolerates a cleared delegate and returns null; the other two
            // invoke their delegate directly.
            if (wDelegate is null)
                return null;

            return wDelegate(_SnapshotReader);
        }

        public Func<ISnapshotReader, int, ISiteCollectionSnapshotReader> GetSiteCollectionSnapshotReaderProxy { get; set; }

        public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int aSiteCollectionIndex)
        {
            return GetSiteCollectionSnapshotReaderProxy(_SnapshotReader, aSiteCollectionIndex);
        }

        public Action<ISnapshotReader> DisposeProxy { get; set; }

        public void Dispose()
        {
            DisposeProxy(_SnapshotReader);
        }

        #endregion

        private readonly ISnapshotReader _SnapshotReader;

    }

}
