/*
 * Reads one site collection's data from an older-format snapshot. GetMetrics returns a single
 * summary object, and every other member returns a sequence. The sequences cover administrators as
 * integer ids, sharing domain lists, groups, objects, sharing links and their memberships, subtree
 * info, and direct and effective permissions.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Reader
{
    interface ISiteCollectionReader
    {
        SiteCollectionMetrics GetMetrics();
        /// <summary>
        /// Administrators come back as bare integer ids, not as entities.
        /// </summary>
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
