/*
 * Read contract for the common part of a snapshot. The farm comes through an IProvider, while
 * levels, policies, principals, alternate URLs, web applications, site collections, anonymous
 * policies, principal policies and memberships, transit principals, zones and policy permissions
 * each come as an IEnumerable.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader
{
    interface ICommonSnapshotReader
    {
        IProvider<Farm> GetFarmProvider();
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
