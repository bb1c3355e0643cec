/*
 * Bundles the common and site collection converters so that one object can be passed to the
 * snapshot reader adapter. It keeps no other state, and its properties return exactly the
 * instances given to the constructor, unchanged and without copying.
 */
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_Maia
{
    internal class SnapshotConverter : ISnapshotConverter
    {
        private readonly ICommonSnapshotConverter commonConverter;
        private readonly ISiteCollectionSnapshotConverter siteCollectionConverter;

        public SnapshotConverter(ICommonSnapshotConverter commonConverter, ISiteCollectionSnapshotConverter siteCollectionConverter)
        {
            this.commonConverter = Throw.IfNullElseReturn(commonConverter, nameof(commonConverter));
            this.siteCollectionConverter = Throw.IfNullElseReturn(siteCollectionConverter, nameof(siteCollectionConverter));
        }

        /// <summary>
        /// Used by the snapshot reader adapter to build each common snapshot reader adapter.
        /// </summary>
        public ICommonSnapshotConverter CommonSnapshotConverter
        {
            get
            {
                return this.commonConverter;
            }
        }

        /// <summary>
        /// Used by the snapshot reader adapter to build each site collection snapshot reader
        /// adapter.
        /// </summary>
        public ISiteCollectionSnapshotConverter SiteCollectionSnapshotConverter
        {
            get
            {
                return this.siteCollectionConverter;
            }
        }
    }
}
