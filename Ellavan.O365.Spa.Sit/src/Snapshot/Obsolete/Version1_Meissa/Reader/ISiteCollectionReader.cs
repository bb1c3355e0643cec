/*
 * Declares the read surface for one site collection. It provides an integer stream from
 * GetAdministrators plus streams of SPO groups, SPO objects, group memberships, group permissions
 * and principal permissions.
 */
using System.Collections.Generic;

using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Reader
{
    interface ISiteCollectionReader
    {
        IEnumerable<int> GetAdministrators();

        IEnumerable<SpoGroup> GetSpoGroups();

        IEnumerable<SpoObject> GetSpoObjects();

        IEnumerable<SpoGroupMembership> GetSpoGroupMemberships();

        IEnumerable<SpoGroupPermission> GetSpoGroupPermissions();

        IEnumerable<PrincipalPermission> GetPrincipalPermissions();
    }
}
