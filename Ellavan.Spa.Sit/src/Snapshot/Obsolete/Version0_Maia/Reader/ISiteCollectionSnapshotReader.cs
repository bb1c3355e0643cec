/*
 * Lists what a Maia-format site collection snapshot yields: sequences of users, groups, securable
 * objects, administrators, group permissions, group memberships and principal permissions, each
 * pulled through its own getter.
 */
using System.Collections.Generic;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader
{
    interface ISiteCollectionSnapshotReader
    {
        IEnumerable<SPUser> GetUserProvider();

        IEnumerable<SPGroup> GetGroupProvider();

        IEnumerable<SPObject> GetObjectProvider();

        IEnumerable<Administrator> GetAdministratorProvider();
        
        IEnumerable<SPGroupPermission> GetGroupPermissionProvider();
        
        IEnumerable<SPGroupMembership> GetGroupMembershipProvider();

        IEnumerable<PrincipalPermissions> GetPrincipalPermissionsProvider();
    }
}
