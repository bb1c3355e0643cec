/*
 * Reads the farm-wide part of a snapshot as current Entity.Common objects. Farm, version and
 * common metrics arrive through IProvider getters, and the other twelve entity kinds arrive as
 * IEnumerable sequences, from levels and policies through to principal policy permissions.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.Spa.Sit.Snapshot.Reader
{
    interface ICommonSnapshotReader
    {
        IProvider<Farm> GetFarmProvider();

        IProvider<System.Version> GetVersionProvider();

        IProvider<CommonMetrics> GetCommonMetricsProvider();

        IEnumerable<Level> GetLevelProvider();

        IEnumerable<PermissionPolicy> GetPolicyProvider();

        IEnumerable<Principal> GetPrincipalProvider();

        IEnumerable<AlternateUrl> GetAlternateUrlProvider();

        IEnumerable<WebApplication> GetWebApplicationProvider();

        /// <summary>
        /// Its entries have the SiteCollection type that
        /// CommonSnapshotProcessor.GetSiteCollectionSnapshotProcessor accepts.
        /// </summary>
        IEnumerable<SiteCollection> GetSiteCollectionProvider();

        IEnumerable<Anonymous> GetAnonymousPolicyProvider();

        IEnumerable<PrincipalPolicy> GetPrincipalPolicyProvider();

        IEnumerable<TransitPrincipal> GetTransitPrincipalProvider();

        IEnumerable<WebApplicationZone> GetWebApplicationZoneProvider();

        IEnumerable<PrincipalMembership> GetPrincipalMembershipProvider();

        IEnumerable<PrincipalPolicyPermission> GetPrincipalPolicyPermissionProvider();
    }
}
