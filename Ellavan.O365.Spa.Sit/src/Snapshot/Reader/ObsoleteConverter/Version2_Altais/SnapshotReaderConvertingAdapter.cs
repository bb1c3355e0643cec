/*
 * Adapts a reader of the older Version2_Altais snapshot format to the current ISnapshotReader
 * interface by wrapping each sub-reader it hands out in a converting adapter. One EntityConverter
 * is created in the constructor and shared by every common and site collection adapter. Disposing
 * this object disposes the wrapped reader.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Reader;
using Ellavan.Spa.Common;
using System;
using IObsoleteSnapshotReader = Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Reader.ISnapshotReader;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version2_Altais
{
    internal class SnapshotReaderConvertingAdapter : ISnapshotReader
    {
        private readonly IObsoleteSnapshotReader obsoleteSnapshotReader;
        private readonly EntityConverter entityConverter;

        public SnapshotReaderConvertingAdapter(IObsoleteSnapshotReader obsoleteSnapshotReader)
        {
            Throw.IfNull(obsoleteSnapshotReader);

            this.obsoleteSnapshotReader = obsoleteSnapshotReader;
            // Created once, so all adapters returned by this instance convert entities through the
            // same converter.
            this.entityConverter = new EntityConverter();
        }

        public ICommonReader GetCommonSnapshotReader()
        {
            var obsoleteCommonReader = this.obsoleteSnapshotReader.GetCommonSnapshotReader();

            return new CommonSnapshotReaderConvertingAdapter(obsoleteCommonReader, this.entityConverter);
        }

        public ISiteCollectionReader GetSiteCollectionSnapshotReader(int id)
        {
            var obsoleteSiteReader = this.obsoleteSnapshotReader.GetSiteCollectionSnapshotReader(id);

            return new SiteCollectionSnapshotReaderConvertingAdapter(obsoleteSiteReader, this.entityConverter);
        }

        /// <summary>
        /// Only the wrapped reader is disposed here; adapters handed out earlier are not tracked by
        /// this object.
        /// </summary>
        public void Dispose()
        {
            this.obsoleteSnapshotReader.Dispose();
        }
    }
}
