/*
 * Supplies converters that turn obsolete Version1_Alcyone site-collection entities into their
 * current snapshot counterparts. Each getter wraps a lambda in a ConverterFunction, and that
 * lambda builds the new entity from the source's fields, passed by position. The lambdas capture
 * no state, so every call returns an independent converter and the getters can be called in any
 * order. Enum fields go through EnumConverter's numeric casts, and the object's native id comes
 * from a constant rather than from the source.
 */
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using SnapshotConverter = Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using ObsoleteEntity = Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Alcyone
{
    class SiteCollectionSnapshotConverter : ISiteCollectionSnapshotConverter
    {
        public IConverter<ObsoleteEntity.SPUser, SPUser> GetUserConverter()
        {
            // Only the id and name are copied; the group converter below follows the same shape.
            return new ConverterFunction<ObsoleteEntity.SPUser, Snapshot.Entity.SiteCollection.SPUser>(
                source => new Snapshot.Entity.SiteCollection.SPUser(source.Id, source.Name));
        }

        public IConverter<ObsoleteEntity.SPGroup, SPGroup> GetGroupConverter()
        {
            return new ConverterFunction<ObsoleteEntity.SPGroup, Snapshot.Entity.SiteCollection.SPGroup>(
                source => new Snapshot.Entity.SiteCollection.SPGroup(source.Id, source.Name));
        }

        public IConverter<ObsoleteEntity.SPObject, SPObject> GetObjectConverter()
        {
            // Type and AnonymousPolicy pass through EnumConverter. The native id is never read
            // from the source, so every converted object receives the same value from
            // ObsoleteSnapshotConvertingConstants.
            return new ConverterFunction<ObsoleteEntity.SPObject, Snapshot.Entity.SiteCollection.SPObject>(
                source => new Snapshot.Entity.SiteCollection.SPObject(source.Id, source.Name, source.Url, EnumConverter.Convert(source.Type), source.ParentId,
                    EnumConverter.Convert(source.AnonymousPolicy), source.HasUniquePermissions,
                    ObsoleteSnapshotConvertingConstants.SiteCollection.SPObject.NativeId));
        }

        public IConverter<ObsoleteEntity.Administrator, Administrator> GetAdministratorConverter()
        {
            // The principal id is the only field carried over to the new Administrator.
            return new ConverterFunction<ObsoleteEntity.Administrator, Administrator>(source => new Administrator(source.PrincipalId));
        }

        public IConverter<ObsoleteEntity.SPGroupPermission, SPGroupPermission> GetGroupPermissionConverter()
        {
            return new ConverterFunction<ObsoleteEntity.SPGroupPermission, SPGroupPermission>(
                source => new Snapshot.Entity.SiteCollection.SPGroupPermission(source.SpGroupId, source.SpLevelId, source.SpObjectId));
        }

        public IConverter<ObsoleteEntity.SPGroupMembership, SPGroupMembership> GetGroupMembershipConverter()
        {
            return new ConverterFunction<ObsoleteEntity.SPGroupMembership, SPGroupMembership>(
                source => new Snapshot.Entity.SiteCollection.SPGroupMembership(source.PrincipalId, source.SpGroupId));
        }

        public IConverter<ObsoleteEntity.PrincipalPermissions, Snapshot.Entity.SiteCollection.PrincipalPermissions>
            GetPrincipalPermissionsConverter()
        {
            return new ConverterFunction<ObsoleteEntity.PrincipalPermissions, Snapshot.Entity.SiteCollection.PrincipalPermissions>(
                source => new Snapshot.Entity.SiteCollection.PrincipalPermissions(source.PrincipalId, source.LevelId, source.SpObjectId));
        }

        public IConverter<ObsoleteEntity.SiteCollectionMetrics, Entity.SiteCollection.SiteCollectionMetrics> GetSiteCollectionMetricsConverter()
        {
            return new ConverterFunction<ObsoleteEntity.SiteCollectionMetrics, Snapshot.Entity.SiteCollection.SiteCollectionMetrics>(
                source => new Snapshot.Entity.SiteCollection.SiteCollectionMetrics(source.HasBreakInheritance, source.ShareByLinkEnabled,
                    source.AnonymousSharingSitesCount, source.SitesCount, source.EmptyGroupsCount, source.GroupsCount,
                    source.ListItemsCount, source.DocumentsCount, source.EveryoneSharedObjectsCount));
        }
    }
}
