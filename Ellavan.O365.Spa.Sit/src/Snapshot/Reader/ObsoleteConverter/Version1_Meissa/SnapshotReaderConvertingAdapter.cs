/*
 * Wraps a Version1_Meissa snapshot reader so callers can use the current ISnapshotReader
 * interface. Each adapter creates one EntityConverter and hands it to every common and
 * site-collection adapter it returns. Disposing the adapter disposes the wrapped reader.
 */
using System;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Reader;
using Ellavan.Spa.Common;
using ICommonReader = Ellavan.O365.Spa.Sit.Snapshot.Reader.ICommonReader;
using ISiteCollectionReader = Ellavan.O365.Spa.Sit.Snapshot.Reader.ISiteCollectionReader;
using ISnapshotReader = Ellavan.O365.Spa.Sit.Snapshot.Reader.ISnapshotReader;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Meissa
{
    internal class SnapshotReaderConvertingAdapter : ISnapshotReader, IDisposable
    {
        private readonly Obsolete.Version1_Meissa.Reader.ISnapshotReader oldReader;
        private readonly EntityConverter converter;

        public SnapshotReaderConvertingAdapter(Obsolete.Version1_Meissa.Reader.ISnapshotReader oldReader)
        {
            Throw.IfNull(oldReader, nameof(oldReader));

            this.oldReader = oldReader;
            // The converter is created here rather than injected, so all child adapters built from
            // one snapshot reader share one instance.
            this.converter = new EntityConverter();
        }
        
        public ICommonReader GetCommonSnapshotReader()
        {
            var oldCommonReader = oldReader.GetCommonSnapshotReader();
            return new CommonSnapshotReaderConvertingAdapter(oldCommonReader, converter);
        }

        /// <summary>
        /// Each call builds a new adapter, and the index passes unchanged to the old reader.
        /// </summary>
        public ISiteCollectionReader GetSiteCollectionSnapshotReader(int index)
        {
            var oldSiteReader = oldReader.GetSiteCollectionSnapshotReader(index);
            return new SiteCollectionSnapshotReaderConvertingAdapter(oldSiteReader, converter);
        }

        public void Dispose()
        {
            // Only the wrapped reader is disposed, and the converter is left as it is.
            oldReader.Dispose();
        }
    }
}
