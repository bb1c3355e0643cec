/*
 * Declares the converters that lift Maia snapshot entities into the current Entity model, one
 * getter per entity kind. Each IConverter pairs a Maia type, either imported by the using
 * directive or spelled out under Obsolete.Version0_Maia, with its Entity.Common or
 * Entity.SiteCollection counterpart. Common and site collection entities are split over two
 * interfaces, matching the split between the common and site collection readers.
 */
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common;
using Ellavan.Spa.Common.Converter;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_Maia
{
    /// <summary>
    /// Thirteen common converters; none of them handles common metrics.
    /// </summary>
    interface ICommonSnapshotConverter
    {
        IConverter<AlternateUrl, Entity.Common.AlternateUrl> GetAlternateUrlConverter();

        IConverter<Anonymous, Entity.Common.Anonymous> GetAnonymousPolicyConverter();

        IConverter<Farm, Entity.Common.Farm> GetFarmConverter();

        IConverter<Level, Entity.Common.Level> GetLevelConverter();

        IConverter<PermissionPolicy, Entity.Common.PermissionPolicy> GetPolicyConverter();

        IConverter<Principal, Entity.Common.Principal> GetPrincipalConverter();

        IConverter<PrincipalMembership, Entity.Common.PrincipalMembership> GetPrincipalMembershipConverter();

        IConverter<PrincipalPolicy, Entity.Common.PrincipalPolicy> GetPrincipalPolicyConverter();

        IConverter<PrincipalPolicyPermission, Entity.Common.PrincipalPolicyPermission> GetPrincipalPolicyPermissionConverter();

        IConverter<SiteCollection, Entity.Common.SiteCollection> GetSiteCollectionConverter();

        IConverter<TransitPrincipal, Entity.Common.TransitPrincipal> GetTransitPrincipalConverter();

        IConverter<WebApplication, Entity.Common.WebApplication> GetWebApplicationConverter();

        IConverter<WebApplicationZone, Entity.Common.WebApplicationZone> GetWebApplicationZoneConverter();
    }

    /// <summary>
    /// Covers each of the seven entity sequences a Maia site collection reader yields; it has no
    /// metrics converter.
    /// </summary>
    interface ISiteCollectionSnapshotConverter
    {
        /// <summary>
        /// Source types are spelled in full because the using directive imports only the Maia
        /// common entities.
        /// </summary>
        IConverter<Obsolete.Version0_Maia.Entity.SiteCollection.Administrator, Entity.SiteCollection.Administrator> GetAdministratorConverter();

        IConverter<Obsolete.Version0_Maia.Entity.SiteCollection.SPGroup, Entity.SiteCollection.SPGroup> GetGroupConverter();

        IConverter<Obsolete.Version0_Maia.Entity.SiteCollection.SPGroupMembership, Entity.SiteCollection.SPGroupMembership> GetGroupMembershipConverter();

        IConverter<Obsolete.Version0_Maia.Entity.SiteCollection.SPGroupPermission, Entity.SiteCollection.SPGroupPermission> GetGroupPermissionConverter();

        IConverter<Obsolete.Version0_Maia.Entity.SiteCollection.SPObject, Entity.SiteCollection.SPObject> GetObjectConverter();

        IConverter<Obsolete.Version0_Maia.Entity.SiteCollection.PrincipalPermissions, Entity.SiteCollection.PrincipalPermissions> GetPrincipalPermissionsConverter();

        IConverter<Obsolete.Version0_Maia.Entity.SiteCollection.SPUser, Entity.SiteCollection.SPUser> GetUserConverter();
    }
}
