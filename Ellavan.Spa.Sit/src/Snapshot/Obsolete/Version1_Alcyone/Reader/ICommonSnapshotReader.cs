/*
 * Reads the farm-wide part of an Alcyone snapshot. Farm, version and common metrics come back as
 * single IProvider results, while levels, policies, principals, alternate URLs, web applications,
 * site collections, anonymous policies, principal policies, transit principals, zones, memberships
 * and policy permissions come back as sequences of Alcyone entities.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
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

        IEnumerable<SiteCollection> GetSiteCollectionProvider();

        IEnumerable<Anonymous> GetAnonymousPolicyProvider();

        IEnumerable<PrincipalPolicy> GetPrincipalPolicyProvider();

        IEnumerable<TransitPrincipal> GetTransitPrincipalProvider();

        IEnumerable<WebApplicationZone> GetWebApplicationZoneProvider();

        IEnumerable<PrincipalMembership> GetPrincipalMembershipProvider();

        IEnumerable<PrincipalPolicyPermission> GetPrincipalPolicyPermissionProvider();
    }
}
