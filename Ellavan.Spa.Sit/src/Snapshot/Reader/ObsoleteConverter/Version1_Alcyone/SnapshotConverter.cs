/*
 * Bundles the common and site-collection converters into one ISnapshotConverter, which
 * SnapshotReaderConvertingAdapter reads to give each sub-reader adapter it creates the matching
 * converter. Both are passed through Throw.IfNullElseReturn in the constructor and exposed only
 * through read-only properties, so the pair stays fixed for the object's lifetime.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Sit.Snapshot.Entity;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Alcyone
{
	internal class SnapshotConverter : ISnapshotConverter
	{

		private readonly ICommonSnapshotConverter commonSnapshotConverter;
		private readonly ISiteCollectionSnapshotConverter siteCollectionSnapshotConverter;

		public SnapshotConverter(
			ICommonSnapshotConverter commonSnapshotConverter,
			ISiteCollectionSnapshotConverter siteCollectionSnapshotConverter)
		{
			this.commonSnapshotConverter = Throw.IfNullElseReturn(commonSnapshotConverter, nameof(commonSnapshotConverter));
			this.siteCollectionSnapshotConverter = Throw.IfNullElseReturn(siteCollectionSnapshotConverter, nameof(siteCollectionSnapshotConverter));
		}

		public ICommonSnapshotConverter CommonSnapshotConverter => commonSnapshotConverter;
		public ISiteCollectionSnapshotConverter SiteCollectionSnapshotConverter => siteCollectionSnapshotConverter;
	}
}
