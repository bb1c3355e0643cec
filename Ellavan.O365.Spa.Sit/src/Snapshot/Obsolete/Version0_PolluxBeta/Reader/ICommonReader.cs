/*
 * Declares the snapshot-wide read surface. It provides single Tenant and System.Version values,
 * two integer streams, and entity streams for levels, principals, site collections, principal
 * memberships, principal-to-source relations and Windows Active Directory principal sources.
 */
using System.Collections.Generic;

using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Reader
{
    interface ICommonReader
    {
        Tenant GetTenant();

        System.Version GetVersion();

        IEnumerable<int> GetPrincipalsCanShareUsers();

        IEnumerable<int> GetPrincipalsCanShareUsersAndAnonymous();

        IEnumerable<Level> GetLevels();

        IEnumerable<Principal> GetPrincipals();

        IEnumerable<SiteCollection> GetSiteCollections();

        IEnumerable<PrincipalMembership> GetPrincipalMemberships();

        IEnumerable<PrincipalToSourceRelation> GetPrincipalToSourceRelations();

        IEnumerable<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSources();
    }
}
