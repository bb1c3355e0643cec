/*
 * Reads one site collection's part of a snapshot: metrics through IProvider, seven entity
 * sequences, and three int sequences for empty groups, anonymously shared sites and
 * Everyone-shared objects.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.Snapshot.Reader
{
    interface ISiteCollectionSnapshotReader
    {
        /// <summary>
        /// The only single-value getter here; every other getter returns a sequence.
        /// </summary>
        IProvider<SiteCollectionMetrics> GetMetricProvider();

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
