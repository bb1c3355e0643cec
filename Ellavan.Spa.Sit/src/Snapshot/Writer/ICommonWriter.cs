/*
 * Hands out one consumer for each common entity kind when a snapshot is written. The fourteen
 * kinds match the common reader's getters, except that there is no consumer for System.Version;
 * farm and common metrics, which are read through IProvider, are written through the same kind of
 * consumer as the sequences.
 */
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    interface ICommonWriter
    {
        IDisposableConsumer<Farm> GetFarmConsumer();

        IDisposableConsumer<Level> GetLevelConsumer();

        IDisposableConsumer<PermissionPolicy> GetPolicyConsumer();

        IDisposableConsumer<Principal> GetPrincipalConsumer();

        IDisposableConsumer<AlternateUrl> GetAlternateUrlConsumer();

        IDisposableConsumer<CommonMetrics> GetCommonMetricsConsumer();

        IDisposableConsumer<WebApplication> GetWebApplicationConsumer();

        IDisposableConsumer<SiteCollection> GetSiteCollectionConsumer();

        IDisposableConsumer<Anonymous> GetAnonymousPolicyConsumer();

        IDisposableConsumer<PrincipalPolicy> GetPrincipalPolicyConsumer();

        IDisposableConsumer<TransitPrincipal> GetTransitPrincipalConsumer();

        IDisposableConsumer<WebApplicationZone> GetWebApplicationZoneConsumer();

        IDisposableConsumer<PrincipalMembership> GetPrincipalMembershipConsumer();

        IDisposableConsumer<PrincipalPolicyPermission> GetPrincipalPolicyPermissionConsumer();
    }
}
