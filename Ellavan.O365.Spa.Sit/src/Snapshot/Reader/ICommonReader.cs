/*
 * Reads the tenant-wide part of a snapshot. Tenant, format version, snapshot info and metrics come
 * back as single objects. Principals, memberships, levels, site collections, sharing lists, used
 * processors and source relations come back as sequences.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader
{
    interface ICommonReader
    {
        Tenant GetTenant();
        System.Version GetVersion();
        SnapshotInfo GetSnapshotInfo();
        CommonMetrics GetCommonMetrics();
        /// <summary>
        /// Sharing-capable principals are returned as integer ids only, in two lists: users only,
        /// and users plus anonymous.
        /// </summary>
        IEnumerable<int> GetPrincipalsCanShareUsers();
        IEnumerable<int> GetPrincipalsCanShareUsersAndAnonymous();
        IEnumerable<string> GetSharingDomainAllowList();
        IEnumerable<string> GetSharingDomainBlockList();
        IEnumerable<Level> GetLevels();
        IEnumerable<Principal> GetPrincipals();
        IEnumerable<SiteCollection> GetSiteCollections();
        IEnumerable<TransitPrincipal> GetTransitPrincipals();
        IEnumerable<PrincipalMembership> GetPrincipalMemberships();
        IEnumerable<SnapshotProcessorInfo> GetUsedProcessors();
        IEnumerable<PrincipalToSourceRelation> GetPrincipalToSourceRelations();
        IEnumerable<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSources();
    }
}
