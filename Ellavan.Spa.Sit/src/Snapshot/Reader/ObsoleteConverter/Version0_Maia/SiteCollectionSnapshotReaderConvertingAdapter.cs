/*
 * Presents a version-0 site collection snapshot reader through the current
 * ISiteCollectionSnapshotReader interface. Users, groups, objects, administrators, group
 * permissions, memberships and principal permissions come from the wrapped reader. Each of their
 * elements is mapped by the matching converter taken from the site collection converter. Because
 * the mapping uses Select, conversion is deferred until the caller enumerates, and each new
 * enumeration enumerates the wrapped sequence again. Metrics, empty group ids, anonymously shared
 * sites and objects shared with everyone are not read from the wrapped reader at all. They come
 * from fixed values in ObsoleteSnapshotConvertingConstants.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_Maia.Constants;
using ObsoleteReader = Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader;
using ObsoleteEntitySiteCollection = Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_Maia
{
    internal class SiteCollectionSnapshotReaderConvertingAdapter : ISiteCollectionSnapshotReader
    {
        /// <summary>
        /// Source of the version-0 entities; every converted sequence is produced from its Get
        /// methods.
        /// </summary>
        private readonly ObsoleteReader.ISiteCollectionSnapshotReader reader;
        /// <summary>
        /// Supplies one converter per entity kind; it is asked for the right converter each time an
        /// element is converted.
        /// </summary>
        private readonly ISiteCollectionSnapshotConverter converter;

        public SiteCollectionSnapshotReaderConvertingAdapter(ObsoleteReader.ISiteCollectionSnapshotReader reader, ISiteCollectionSnapshotConverter converter)
        {
            this.reader = Throw.IfNullElseReturn(reader, nameof(reader));
            this.converter = Throw.IfNullElseReturn(converter, nameof(converter));
        }

        public IProvider<SiteCollectionMetrics> GetMetricProvider()
        {
            // The constant is captured in a lambda rather than read here, so the value is taken
            // whenever the provider invokes it.
            return new ProviderFunction<SiteCollectionMetrics>(() => ObsoleteSnapshotConvertingConstants.SiteCollection.SiteCollectionMetrics);
        }

        public IEnumerable<int> GetEmptyGroupIdProvider()
        {
            // Returned unchanged, with no conversion, so every adapter instance yields the same
            // values whatever site collection it wraps.
            return ObsoleteSnapshotConvertingConstants.SiteCollection.EmptyGroupIds;
        }

        public IEnumerable<SPUser> GetUserProvider()
        {
            // Nothing is converted here: ConvertUser runs once per user as the caller iterates,
            // and iterating twice converts twice.
            return this.reader.GetUserProvider().Select(this.ConvertUser);
        }

        public IEnumerable<SPGroup> GetGroupProvider()
        {
            return this.reader.GetGroupProvider().Select(this.ConvertGroup);
        }

        public IEnumerable<SPObject> GetObjectProvider()
        {
            return this.reader.GetObjectProvider().Select(this.ConvertObject);
        }

        public IEnumerable<Administrator> GetAdministratorProvider()
        {
            return this.reader.GetAdministratorProvider().Select(this.ConvertAdministrator);
        }

        public IEnumerable<SPGroupPermission> GetGroupPermissionProvider()
        {
            return this.reader.GetGroupPermissionProvider().Select(this.ConvertGroupPermission);
        }

        public IEnumerable<SPGroupMembership> GetGroupMembershipProvider()
        {
            return this.reader.GetGroupMembershipProvider().Select(this.ConvertGroupMembership);
        }

        public IEnumerable<PrincipalPermissions> GetPrincipalPermissionsProvider()
        {
            return this.reader.GetPrincipalPermissionsProvider().Select(this.ConvertPrincipalPermissions);
        }

        public IEnumerable<int> GetAnonymousSharedSitesProvider()
        {
            // Comes from a fixed constant, not from the wrapped reader.
            return ObsoleteSnapshotConvertingConstants.SiteCollection.AnonymousSharedSites;
        }

        public IEnumerable<int> GetEveryoneSharedObjectsProvider()
        {
            // Comes from a fixed constant, not from the wrapped reader.
            return ObsoleteSnapshotConvertingConstants.SiteCollection.EveryoneSharedObjects;
        }

        private SPUser ConvertUser(ObsoleteEntitySiteCollection.SPUser user)
        {
            // GetUserConverter is called again for every element rather than once per sequence, so
            // a converter that changes between calls affects later elements.
            return this.converter.GetUserConverter().Convert(user);
        }

        private SPGroup ConvertGroup(ObsoleteEntitySiteCollection.SPGroup group)
        {
            return this.converter.GetGroupConverter().Convert(group);
        }

        private SPObject ConvertObject(ObsoleteEntitySiteCollection.SPObject obj)
        {
            return this.converter.GetObjectConverter().Convert(obj);
        }

        private Administrator ConvertAdministrator(ObsoleteEntitySiteCollection.Administrator admin)
        {
            return this.converter.GetAdministratorConverter().Convert(admin);
        }

        private SPGroupPermission ConvertGroupPermission(ObsoleteEntitySiteCollection.SPGroupPermission permission)
        {
            return this.converter.GetGroupPermissionConverter().Convert(permission);
        }

        private SPGroupMembership ConvertGroupMembership(ObsoleteEntitySiteCollection.SPGroupMembership membership)
        {
            return this.converter.GetGroupMembershipConverter().Convert(membership);
        }

        private PrincipalPermissions ConvertPrincipalPermissions(ObsoleteEntitySiteCollection.PrincipalPermissions permissions)
        {
            return this.converter.GetPrincipalPermissionsConverter().Convert(permissions);
        }
    }
}
