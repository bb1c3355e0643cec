/*
 * Expands group permissions into one object, principal and level entry per group member.
 * Full-access and site-admin memberships are merged into a list of member principal ids for each
 * group. Each group's permissions are then grouped by object, and every member is paired with
 * every level the group holds on that object. Output is produced lazily, as the caller enumerates
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.SiteCollection
{
    internal class SpoGroupIndexer
    {
        private readonly IEnumerable<SpoGroupMembership> _fullAccessGroupsMembership;
        private readonly IEnumerable<SpoGroupPermission> _spoGroupsPermissions;
        private readonly IEnumerable<SpoGroupMembership> _siteAdminGroupsMembership;

        public SpoGroupIndexer(
            IEnumerable<SpoGroupMembership> fullAccessGroupsMembership,
            IEnumerable<SpoGroupPermission> spoGroupsPermissions,
            IEnumerable<SpoGroupMembership> siteAdminGroupsMembership)
        {
            _fullAccessGroupsMembership = Throw.IfNullElseReturn(fullAccessGroupsMembership, nameof(fullAccessGroupsMembership));
            _spoGroupsPermissions = Throw.IfNullElseReturn(spoGroupsPermissions, nameof(spoGroupsPermissions));
            _siteAdminGroupsMembership = Throw.IfNullElseReturn(siteAdminGroupsMembership, nameof(siteAdminGroupsMembership));
        }
        
        /// <summary>
        /// An iterator, so nothing runs until the result is enumerated, and each enumeration
        /// rereads the three stored sequences. Example: a group with members 10 and 11 that holds
        /// levels 1 and 3 on object 7 yields four entries.
        /// </summary>
        public IEnumerable<ObjectPrincipalPermission> GetIndexedGroups()
        {
            // Union drops memberships that its default equality treats as equal, and GroupBy maps
            // each group id to its member principal ids; a group absent from both lists gets no
            // key.
            var indexedGroups = _fullAccessGroupsMembership
                .Union(_siteAdminGroupsMembership)
                .GroupBy(g => g.GroupId)
                .ToDictionary(g => g.Key, g => g.Select(mem => mem.PrincipalId));
        
            foreach (var groupPermissions in _spoGroupsPermissions.GroupBy(p => p.SpoGroupId).ToDictionary())
            {
                var groupId = groupPermissions.Key;

                // A group that holds permissions but has no members in either list produces
                // nothing.
                if (!indexedGroups.ContainsKey(groupId))
                {
                    continue;
                }

                // For each object, the levels this group holds on it; Select is deferred, so it is
                // evaluated in the loops below.
                var spoObjectsPermissions =
                    groupPermissions.Value
                        .GroupBy(p => p.SpoObjectId)
                        .ToDictionary(g => g.Key, g => g.Select(p => p.LevelId));

                foreach (var objectPermissions in spoObjectsPermissions)
                {
                    // Every member is crossed with every level on this object.
                    foreach (var principalId in indexedGroups[groupId])
                    {
                        foreach (var levelId in objectPermissions.Value)
                        {
                            yield return new ObjectPrincipalPermission(levelId, principalId, objectPermissions.Key);
                        }
                    }
                }
            }
        }
    }
}
