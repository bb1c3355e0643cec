/*
 * Reads one site collection's part of a snapshot in the current entity format. It returns one
 * metrics object, then sequences of administrator ids, sharing domain lists, groups, objects,
 * sharing links, subtree info, memberships, and direct and effective permissions.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader
{
    interface ISiteCollectionReader
    {
        SiteCollectionMetrics GetMetrics();
        IEnumerable<int> GetAdministrators();
        IEnumerable<string> GetSharingDomainAllowList();
        IEnumerable<string> GetSharingDomainBlockList();
        IEnumerable<SpoGroup> GetSpoGroups();
        IEnumerable<SpoObject> GetSpoObjects();
        IEnumerable<SharingLink> GetSharingLinks();
        IEnumerable<SharingLinkMembership> GetSharingLinkMemberships();
        IEnumerable<ObjectsSubtreeInfo> GetSubtreeInfos();
        IEnumerable<SpoGroupMembership> GetSpoGroupMemberships();
        IEnumerable<SpoGroupPermission> GetSpoGroupPermissions();
        IEnumerable<PrincipalPermission> GetPrincipalPermissions();
        IEnumerable<EffectivePrincipalPermission> GetEffectivePrincipalPermissions();
    }
}
