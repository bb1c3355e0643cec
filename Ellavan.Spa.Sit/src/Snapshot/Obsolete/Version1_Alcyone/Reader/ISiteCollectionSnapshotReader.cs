/*
 * Reads one site collection's part of an Alcyone snapshot: a metrics provider, entity sequences
 * for users, groups, objects, administrators, group permissions, memberships and principal
 * permissions, and three plain int sequences.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
{
    interface ISiteCollectionSnapshotReader
    {
        IProvider<SiteCollectionMetrics> GetMetricProvider();

        /// <summary>
        /// Yields plain ints rather than entities, as do the two shared-id sequences at the end.
        /// </summary>
        IEnumerable<int> GetEmptyGroupIdProvider();

        IEnumerable<SPUser> GetUserProvider();

        IEnumerable<SPGroup> GetGroupProvider();

        IEnumerable<SPObject> GetObjectProvider();

        IEnumerable<Administrator> GetAdministratorProvider();

        IEnumerable<SPGroupPermission> GetGroupPermissionProvider();

        IEnumerable<SPGroupMembership> GetGroupMembershipProvider();

        IEnumerable<PrincipalPermissions> GetPrincipalPermissionsProvider();
        
        IEnumerable<int> GetAnonymousSharedSitesProvider();
        
        IEnumerable<int> GetEveryoneSharedObjectsProvider();
    }
}
