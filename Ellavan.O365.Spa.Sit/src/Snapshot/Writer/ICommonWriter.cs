/*
 * Writes the tenant-wide part of a snapshot, mirroring the common reader. Tenant, snapshot info
 * and metrics are set directly, and each sequence is pushed item by item into its own disposable
 * consumer.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common.Consumer;
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    /// <summary>
    /// Unlike the reader, no version is set here; only tenant, snapshot info and metrics are single
    /// values.
    /// </summary>
    interface ICommonWriter : IDisposable
    {
        void SetTenant(Tenant tenant);
        void SetSnapshotInfo(SnapshotInfo snapshotInfo);
        void SetCommonMetrics(CommonMetrics commonMetrics);
        /// <summary>
        /// The two sharing-capable principal lists carry integer ids only, as the reader returns
        /// them.
        /// </summary>
        IDisposableConsumer<int> GetPrincipalsCanShareUsersConsumer();
        IDisposableConsumer<int> GetPrincipalsCanShareUsersAndAnonymousConsumer();
        IDisposableConsumer<string> GetSharingDomainAllowListConsumer();
        IDisposableConsumer<string> GetSharingDomainBlockListConsumer();
        IDisposableConsumer<Level> GetLevelsConsumer();
        IDisposableConsumer<Principal> GetPrincipalConsumer();
        IDisposableConsumer<SiteCollection> GetSiteCollecionConsumer();
        IDisposableConsumer<TransitPrincipal> GetTransitPrincipalConsumer();
        IDisposableConsumer<PrincipalMembership> GetPrincipalMembershipConsumer();
        IDisposableConsumer<SnapshotProcessorInfo> GetUsedProcessorsConsumer();
        IDisposableConsumer<PrincipalToSourceRelation> GetPrincipalToSourceRelationConsumer();
        IDisposableConsumer<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSourceConsumer();
    }
}
