/*
 * Supplies one converter per site-collection entity, each turning a record read from a
 * Version0_Maia snapshot into the matching current entity. Every getter wraps a lambda in a new
 * ConverterFunction, so the converters share no state. Ids are copied verbatim, which keeps
 * references between converted users, groups, objects and permissions pointing at the same
 * records. Enum fields go through EnumConverter.
 */
using Ellavan.Spa.Common.Converter;
using ObsoleteSiteCollection = Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.SiteCollection;
using NewSiteCollection = Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;




namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_Maia
{
    class SiteCollectionSnapshotConverter : ISiteCollectionSnapshotConverter
    {
        public IConverter<ObsoleteSiteCollection.SPUser, NewSiteCollection.SPUser> GetUserConverter()
        {
            // Only Id and Name are carried across into the new user.
            return new ConverterFunction<ObsoleteSiteCollection.SPUser, NewSiteCollection.SPUser>(
                x => new NewSiteCollection.SPUser(x.Id, x.Name));
        }

        public IConverter<ObsoleteSiteCollection.SPGroup, NewSiteCollection.SPGroup> GetGroupConverter()
        {
            return new ConverterFunction<ObsoleteSiteCollection.SPGroup, NewSiteCollection.SPGroup>(
                x => new NewSiteCollection.SPGroup(x.Id, x.Name));
        }

        public IConverter<ObsoleteSiteCollection.SPObject, NewSiteCollection.SPObject> GetObjectConverter()
        {
            // Type and AnonymousPolicy are converted by numeric casts. The last constructor
            // argument is not read from x; it is the same constant for every converted object.
            return new ConverterFunction<ObsoleteSiteCollection.SPObject, NewSiteCollection.SPObject>(
                x => new NewSiteCollection.SPObject(x.Id, x.Name, x.Url, EnumConverter.Convert(x.Type), x.ParentId, EnumConverter.Convert(x.AnonymousPolicy), x.HasUniquePermissions,
                    ObsoleteSnapshotConvertingConstants.SiteCollection.SPObject.NativeId));
        }

        public IConverter<ObsoleteSiteCollection.Administrator, NewSiteCollection.Administrator> GetAdministratorConverter()
        {
            return new ConverterFunction<ObsoleteSiteCollection.Administrator, NewSiteCollection.Administrator>(
                x => new NewSiteCollection.Administrator(x.PrincipalId));
        }

        public IConverter<ObsoleteSiteCollection.SPGroupPermission, NewSiteCollection.SPGroupPermission> GetGroupPermissionConverter()
        {
            // SpGroupId, SpLevelId and SpObjectId are kept unchanged, so they still match the ids
            // the group and object converters emit.
            return new ConverterFunction<ObsoleteSiteCollection.SPGroupPermission, NewSiteCollection.SPGroupPermission>(
                x => new NewSiteCollection.SPGroupPermission(x.SpGroupId, x.SpLevelId, x.SpObjectId));
        }

        public IConverter<ObsoleteSiteCollection.SPGroupMembership, NewSiteCollection.SPGroupMembership> GetGroupMembershipConverter()
        {
            return new ConverterFunction<ObsoleteSiteCollection.SPGroupMembership, NewSiteCollection.SPGroupMembership>(
                x => new NewSiteCollection.SPGroupMembership(x.PrincipalId, x.SpGroupId));
        }

        public IConverter<ObsoleteSiteCollection.PrincipalPermissions, NewSiteCollection.PrincipalPermissions> GetPrincipalPermissionsConverter()
        {
            // LevelId becomes the new entity's level argument in the same position, alongside the
            // unchanged principal and object ids.
            return new ConverterFunction<ObsoleteSiteCollection.PrincipalPermissions, NewSiteCollection.PrincipalPermissions>(
                x => new NewSiteCollection.PrincipalPermissions(x.PrincipalId, x.LevelId, x.SpObjectId));
        }
    }
}
