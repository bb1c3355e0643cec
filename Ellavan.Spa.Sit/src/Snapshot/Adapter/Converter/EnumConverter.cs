/*
 * Maps collected enum values to snapshot enums by casting the underlying number, so each pair of
 * enums must keep the same numeric values. A source value with no matching target member passes
 * through as an unnamed value rather than failing. The class also reads the anonymous permission
 * mask from webs and lists.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;
    using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
    using Ellavan.SharePoint.Audit.Services.Interfaces;
    using Ellavan.Spa.Sit.Snapshot.Entity.Enums;
    using AnonymousAllowedState = Ellavan.Spa.Sit.Snapshot.Entity.Enums.AnonymousAllowedState;
    using AnonymousPolicy = Ellavan.Spa.Sit.Snapshot.Entity.Enums.AnonymousPolicy;
    using PrincipalType = Ellavan.Spa.Sit.Snapshot.Entity.Enums.PrincipalType;
    using LockStatus = Ellavan.Spa.Sit.Snapshot.Entity.Enums.LockStatus;

    internal static class EnumConverter
    {
        public static Zone Convert(UrlZone collection)
        {
            return (Zone)collection;
        }

        public static AnonymousAllowedState Convert(Ellavan.SharePoint.Audit.Services.Interfaces.AnonymousAllowedState isAnonymousAllowed)
        {
            return (AnonymousAllowedState)isAnonymousAllowed;
        }

        public static Permission Convert(RolePermissions anonymousPermissions)
        {
            return (Permission)anonymousPermissions;
        }

        public static AnonymousPolicy Convert(Ellavan.SharePoint.Audit.Services.Interfaces.AnonymousPolicy anonymousPolicy)
        {
            return (AnonymousPolicy)anonymousPolicy;
        }

        public static ObjectType Convert(SharePointObjectType objectType)
        {
            return (ObjectType)objectType;
        }

        public static PrincipalType Convert(Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common.PrincipalType type)
        {
            return (PrincipalType)type;
        }

        public static LockStatus Convert(Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common.LockStatus lockStatus)
        {
            return (LockStatus)lockStatus;
        }

        /// <summary>
        /// Casts to STWebSite or STList according to GetObjectType, so that type must match the
        /// object's runtime class or the cast throws. Any other object type yields default, a mask
        /// with no flags set.
        /// </summary>
        public static RolePermissions GetAnonymousPermissions(SiteContentObject siteContentObject)
        {
            return siteContentObject.GetObjectType() switch
            {
                SharePointObjectType.SPWeb => ((STWebSite)siteContentObject).AnonymousMask,
                SharePointObjectType.SPList => ((STList)siteContentObject).AnonymousMask,
                _ => default
            };
        }
    }
}
