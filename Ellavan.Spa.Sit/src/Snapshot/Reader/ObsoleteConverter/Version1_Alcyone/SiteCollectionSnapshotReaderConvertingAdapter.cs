/*
 * Presents an obsolete Version1_Alcyone site-collection snapshot reader through the current
 * ISiteCollectionSnapshotReader interface. Each provider method asks the wrapped reader for its
 * data. Where the entity type differs, it maps every item through the matching converter taken
 * from the injected ISiteCollectionSnapshotConverter. Integer id sequences pass through unchanged.
 * Sequences are mapped with LINQ Select, so nothing is converted until the caller enumerates, and
 * every new enumeration re-enumerates the obsolete sequence and converts its items again.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using ObsoleteEntities = Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection;
using ObsoleteReader = Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Alcyone
{
	internal class SiteCollectionSnapshotReaderConvertingAdapter : ISiteCollectionSnapshotReader
	{
		private readonly ObsoleteReader.ISiteCollectionSnapshotReader reader;
		private readonly ISiteCollectionSnapshotConverter converter;

		public SiteCollectionSnapshotReaderConvertingAdapter(
			ObsoleteReader.ISiteCollectionSnapshotReader reader,
			ISiteCollectionSnapshotConverter converter)
		{
			this.reader = Throw.IfNullElseReturn(reader, nameof(reader));
			this.converter = Throw.IfNullElseReturn(converter, nameof(converter));
		}

		public IProvider<SiteCollectionMetrics> GetMetricProvider()
		{
			// The lambda reads the obsolete metrics and converts them each time it runs, so no
			// metrics are read or converted inside this method itself.
			return new ProviderFunction<SiteCollectionMetrics>(() => converter.GetSiteCollectionMetricsConverter().Convert(reader.GetMetricProvider().Get()));
		}

		public IEnumerable<int> GetEmptyGroupIdProvider()
		{
			// Empty group ids are plain integers in both formats, so the obsolete sequence is
			// returned as is, with no conversion step.
			return reader.GetEmptyGroupIdProvider();
		}

		public IEnumerable<SPUser> GetUserProvider()
		{
			// The converter is fetched inside the lambda, so GetUserConverter is called once per
			// enumerated user, not once per call to this method; the other entity providers below
			// follow the same pattern.
			return reader.GetUserProvider().Select(u => converter.GetUserConverter().Convert(u));
		}

		public IEnumerable<SPGroup> GetGroupProvider()
		{
			return reader.GetGroupProvider().Select(g => converter.GetGroupConverter().Convert(g));
		}

		public IEnumerable<SPObject> GetObjectProvider()
		{
			return reader.GetObjectProvider().Select(o => converter.GetObjectConverter().Convert(o));
		}

		public IEnumerable<Administrator> GetAdministratorProvider()
		{
			return reader.GetAdministratorProvider().Select(a => converter.GetAdministratorConverter().Convert(a));
		}

		public IEnumerable<SPGroupPermission> GetGroupPermissionProvider()
		{
			return reader.GetGroupPermissionProvider().Select(p => converter.GetGroupPermissionConverter().Convert(p));
		}

		public IEnumerable<SPGroupMembership> GetGroupMembershipProvider()
		{
			return reader.GetGroupMembershipProvider().Select(m => converter.GetGroupMembershipConverter().Convert(m));
		}

		public IEnumerable<PrincipalPermissions> GetPrincipalPermissionsProvider()
		{
			return reader.GetPrincipalPermissionsProvider().Select(p => converter.GetPrincipalPermissionsConverter().Convert(p));
		}

		public IEnumerable<int> GetAnonymousSharedSitesProvider()
		{
			return reader.GetAnonymousSharedSitesProvider();
		}

		public IEnumerable<int> GetEveryoneSharedObjectsProvider()
		{
			return reader.GetEveryoneSharedObjectsProvider();
		}
	}
}
