/*
 * Forwards each ISnapshotReader call to a wrapped reader through a replaceable delegate, so a
 * caller can swap in other behavior for getting the common reader, getting a site collection
 * reader or disposing. The private constructor installs delegates that call straight through to
 * the wrapped reader. The public constructor chains to it before storing the reader, so an
 * unmodified proxy behaves exactly like the reader it wraps.
 */
using System;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.Proxy
{
    class SnapshotReaderProxy : ISnapshotReader
    {
        private readonly ISnapshotReader snapshotReader;
        private Func<ISnapshotReader, ICommonReader> getCommonSnapshotReaderProxy;
        private Func<ISnapshotReader, int, ISiteCollectionReader> getSiteCollectionSnapshotReaderProxy;
        private Action<ISnapshotReader> disposeProxy;
        
        public SnapshotReaderProxy(ISnapshotReader snapshotReader)
           : this()
        {
            // Throws when the reader is null; every delegate receives this stored reader as its
            // first argument.
            this.snapshotReader = Throw.IfNullElseReturn(snapshotReader);
        }

        SnapshotReaderProxy()
        {
            this.GetCommonSnapshotReaderProxy = snapshotReader => snapshotReader.GetCommonSnapshotReader();
            this.GetSiteCollectionSnapshotReaderProxy = (snapshotReader, id) => snapshotReader.GetSiteCollectionSnapshotReader(id);
            this.DisposeProxy = snapshotReader => snapshotReader.Dispose();
        }

        public Func<ISnapshotReader, ICommonReader> GetCommonSnapshotReaderProxy { get => this.getCommonSnapshotReaderProxy; set => this.getCommonSnapshotReaderProxy = value; }

        public ICommonReader GetCommonSnapshotReader()
        {
            // If the delegate has been set to null, this returns a null reader instead of making a
            // call.
            var commonReader = this.GetCommonSnapshotReaderProxy?.Invoke(this.snapshotReader);

            return commonReader;
        }

        public Func<ISnapshotReader, int, ISiteCollectionReader> GetSiteCollectionSnapshotReaderProxy { get => this.getSiteCollectionSnapshotReaderProxy; set => this.getSiteCollectionSnapshotReaderProxy = value; }

        public ISiteCollectionReader GetSiteCollectionSnapshotReader(int id)
        {
            var siteCollectionReader = this.GetSiteCollectionSnapshotReaderProxy(this.snapshotReader, id);

            return siteCollectionReader;
        }

        public Action<ISnapshotReader> DisposeProxy { get => this.disposeProxy; set => this.disposeProxy = value; }

        public void Dispose()
        {
            this.DisposeProxy(this.snapshotReader);
        }
    }
}
