/*
 * Declares fourteen converters from Alcyone common entities to the current Entity.Common types,
 * one for each entity kind the Alcyone common reader yields except System.Version, which both
 * common readers return as the same type. Source types are written in full under
 * Obsolete.Version1_Alcyone because this file imports only the converter namespace.
 */
using Ellavan.Spa.Common.Converter;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Alcyone
{
    interface ICommonSnapshotConverter
    {
        IConverter<Obsolete.Version1_Alcyone.Entity.Common.AlternateUrl, Entity.Common.AlternateUrl> GetAlternateUrlConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.Common.Anonymous, Entity.Common.Anonymous> GetAnonymousPolicyConverter();

        /// <summary>
        /// Common metrics, like the farm, come from an IProvider getter on the reader rather than
        /// from a sequence.
        /// </summary>
        IConverter<Obsolete.Version1_Alcyone.Entity.Common.CommonMetrics, Entity.Common.CommonMetrics> GetCommonMetricsConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.Common.Farm, Entity.Common.Farm> GetFarmConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.Common.Level, Entity.Common.Level> GetLevelConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.Common.PermissionPolicy, Entity.Common.PermissionPolicy> GetPolicyConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.Common.Principal, Entity.Common.Principal> GetPrincipalConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.Common.PrincipalMembership, Entity.Common.PrincipalMembership> GetPrincipalMembershipConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.Common.PrincipalPolicy, Entity.Common.PrincipalPolicy> GetPrincipalPolicyConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.Common.PrincipalPolicyPermission, Entity.Common.PrincipalPolicyPermission> GetPrincipalPolicyPermissionConverter();

        /// <summary>
        /// Converted site collections have the type CommonSnapshotProcessor receives when creating
        /// a site collection processor.
        /// </summary>
        IConverter<Obsolete.Version1_Alcyone.Entity.Common.SiteCollection, Entity.Common.SiteCollection> GetSiteCollectionConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.Common.TransitPrincipal, Entity.Common.TransitPrincipal> GetTransitPrincipalConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.Common.WebApplication, Entity.Common.WebApplication> GetWebApplicationConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.Common.WebApplicationZone, Entity.Common.WebApplicationZone> GetWebApplicationZoneConverter();
    }
}
