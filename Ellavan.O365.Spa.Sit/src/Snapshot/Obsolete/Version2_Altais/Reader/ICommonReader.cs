/*
 * Declares the snapshot-wide read surface. It provides single Tenant, System.Version, SnapshotInfo
 * and CommonMetrics values, integer and string streams, and entity streams for levels, principals,
 * site collections, transit principals, principal memberships, used processors,
 * principal-to-source relations and Windows Active Directory principal sources.
 */
using System.Collections.Generic;

using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Reader
{
    interface ICommonReader
    {
        Tenant GetTenant();

        System.Version GetVersion();

        SnapshotInfo GetSnapshotInfo();

        CommonMetrics GetCommonMetrics();

        IEnumerable<int> GetPrincipalsCanShareUsers();

        IEnumerable<int> GetPrincipalsCanShareUsersAndAnonymous();

        /// <summary>
        /// The allow list and the block list are read through separate methods, each returning a
        /// plain string stream.
        /// </summary>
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
