/*
 * Works out which object ids of one site collection snapshot to pass to the consumer as shared
 * with everyone. Process first derives the set of site collection admins, then ProcessObjectAcls
 * takes one of three paths. If any disable-inheritance id passes the general access policy, or any
 * admin passes the admin access policy, every object accepted by the transferred-object policy is
 * sent. Otherwise it builds effective group membership and groups objects under the root they
 * inherit permissions from. It then finds the roots granted through role assignments and sends the
 * objects under them. The MembershipBag is shared state: SP group memberships are added to it
 * during the call, and Process clears it at the end.
 */
using Common.Logging;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.Reader;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ellavan.Spa.Sit.Snapshot.Processor.EveryoneSharedObjects
{
    internal class EveryoneSharedObjectsScSnapshotProcessor : ISiteCollectionSnapshotProcessor
    {
        private readonly ILog _log = LogManager.GetCurrentClassLogger();
        private readonly IConsumer<int> _consumer;
        private readonly MembershipBag _membershipBag;
        private readonly ScPermissionCalculator _scPermissionCalculator;
        /// <summary>
        /// These ids choose the all-objects path when the access policy allows one of them. They
        /// also act as the groups through which a principal's role assignment can count in
        /// IsAccessToObjectAllowed.
        /// </summary>
        private readonly ICollection<int> _disableInheritanceLevelIds;
        /// <summary>
        /// Every principal id read from the snapshot goes through this resolver before it is
        /// compared with membership keys.
        /// </summary>
        private readonly TransitResolver _transitResolver;
        /// <summary>
        /// Objects this policy rejects still take part in the parent chains built in
        /// ComputeParents, but they are never sent to the consumer.
        /// </summary>
        private readonly Func<SPObject, bool> _transferredObjectPolicy;

        public EveryoneSharedObjectsScSnapshotProcessor(IConsumer<int> consumer, MembershipBag membershipBag,
            ScPermissionCalculator scPermissionCalculator,
            ICollection<int> disableInheritanceLevelIds, TransitResolver transitResolver,
            Func<SPObject, bool> transferredObjectsPolicy)
        {
            // A null collection throws here from Select, before any field is set.
            _log.Debug(Environment.NewLine + string.Join(",",
                disableInheritanceLevelIds.Select(_ => _.ToString()).ToArray()));
            _consumer = consumer;
            _membershipBag = membershipBag;
            _scPermissionCalculator = scPermissionCalculator;
            _disableInheritanceLevelIds = disableInheritanceLevelIds;
            _transitResolver = transitResolver;
            _transferredObjectPolicy = transferredObjectsPolicy;
        }

        public void Process(ISiteCollectionSnapshotReader sr)
        {
            // Admins are computed before ProcessObjectAcls adds SP group memberships to the shared
            // bag, so the admin set reflects the bag as it stood before those additions.
            var adminIds = ComputeAdministrators(_membershipBag, _disableInheritanceLevelIds,
                sr.GetAdministratorProvider());
            ProcessObjectAcls(sr, adminIds, _consumer);
            // Empties the shared bag so memberships added for this site collection do not carry
            // into the next call; this is skipped if an earlier step throws.
            _membershipBag.Clear(true);
        }

        /// <summary>
        /// Keeps only those resolved local admins that appear in the bag's effective membership
        /// map, either as a key or inside a key's group list. For example, admins {5} with map {3:
        /// [5, 7]} give {5}. An admin absent from the map is dropped.
        /// </summary>
        private ICollection<int> ComputeAdministrators(MembershipBag membershipBag,
            ICollection<int> disableInheritanceLevelIds, IEnumerable<Entity.SiteCollection.Administrator> administrators)
        {
            var admins = ComputeLocalAdmins(administrators, _transitResolver);
            var resultDict = membershipBag.ComputeEffectiveAdMemberOf(disableInheritanceLevelIds);
            var retVal = new HashSet<int>();
            foreach (var pair in resultDict)
            {
                if (admins.Contains(pair.Key))
                {
                    _log.Debug($"added: {pair.Key}");
                    retVal.Add(pair.Key);
                }

                foreach (var groupId in pair.Value)
                    if (admins.Contains(groupId))
                    {
                        _log.Debug($"added: {groupId}");
                        retVal.Add(groupId);
                    }
            }

            return retVal;
        }

        /// <summary>
        /// Administrators that resolve to the same id collapse to one entry, and empty input gives
        /// an empty set.
        /// </summary>
        private ICollection<int> ComputeLocalAdmins(IEnumerable<Entity.SiteCollection.Administrator> administrators,
            TransitResolver transitResolver)
        {
            var retVal = new HashSet<int>();
            foreach (var administrator in administrators)
            {
                var id = transitResolver.GetPrincipalId(administrator.PrincipalId);
                retVal.Add(id);
            }

            return retVal;
        }

        /// <summary>
        /// Writes one debug line per key, followed by its comma-joined values.
        /// </summary>
        private void Print(IDictionary<int, ICollection<int>> result)
        {
            var sb = new StringBuilder("memberships (chidlId, members []):\r\n");
            foreach (var pair in result)
                sb.AppendLine(string.Format("{0}, [{1}]", pair.Key, string.Join(",",
                    pair.Value.Select(_ => _.ToString()).ToArray())));
            _log.Debug(sb);
        }

        /// <summary>
        /// Both early paths send every policy-passing object without looking at role assignments.
        /// The policy check on disable-inheritance ids is tried before the per-admin check.
        /// </summary>
        private void ProcessObjectAcls(ISiteCollectionSnapshotReader sr, ICollection<int> adminIds,
            IConsumer<int> consumer)
        {
            if (IsEveryHasAccessPolicyEnabled(this._disableInheritanceLevelIds))
            {
                consumer.Put(sr.GetObjectProvider().Where(_ => this._transferredObjectPolicy(_)).Select(_ => _.Id).ToList());
                return;
            }

            if (IsAnyAdminAccessAllowedByPolicies(adminIds))
            {
                consumer.Put(sr.GetObjectProvider().Where(_ => this._transferredObjectPolicy(_)).Select(_ => _.Id)
                    .ToList());
                return;
            }

            // Effective membership has to exist before GetGrantedObjects, which uses it to decide
            // whose role assignments count.
            var effAdMembership = ComputeEffectiveAdMemberOf(_membershipBag, this._disableInheritanceLevelIds,
                sr.GetGroupMembershipProvider(), _transitResolver);
            Print(effAdMembership);
            var effSPObjects = ComputeEffectiveSpObjects(sr.GetObjectProvider(), this._transferredObjectPolicy);
            LogEffAdMembership(effSPObjects);
            var effElevatedObjects = GetGrantedObjects(sr.GetPrincipalPermissionsProvider(),
                sr.GetGroupPermissionProvider(), effAdMembership, _membershipBag, _transitResolver);
            _log.Debug("effElevatedObjects: " + string.Join(",",
                effElevatedObjects.Select(_ => _.ToString()).ToArray()));
            // Expands each granted root into the objects that inherit from it.
            var effEveryoneSharedObjects = FindEffectiveSharedObjects(effElevatedObjects, effSPObjects);
            consumer.Put(effEveryoneSharedObjects);
        }

        /// <summary>
        /// True only when no id passes the admin access policy, which includes the case of an empty
        /// collection.
        /// </summary>
        private bool WasSiteCollectionAccessDisabled(ICollection<int> ids)
        {
            foreach (var id in ids)
                if (this._scPermissionCalculator.IsAdminAccessAllowedByPolicies(id))
                    return false;
            return true;
        }

        /// <summary>
        /// Stops at the first allowed id. An empty collection gives false, so with no admins the
        /// code falls through to the ACL path.
        /// </summary>
        private bool IsAnyAdminAccessAllowedByPolicies(ICollection<int> ids)
        {
            foreach (var id in ids)
                if (_scPermissionCalculator.IsAdminAccessAllowedByPolicies(id))
                    return true;
            return false;
        }

        /// <summary>
        /// True as soon as one id passes the general access policy; false for an empty collection.
        /// </summary>
        private bool IsEveryHasAccessPolicyEnabled(ICollection<int> ids)
        {
            foreach (var id in ids)
                if (_scPermissionCalculator.IsAccessAllowedByPolicies(id))
                    return true;
            return false;
        }

        /// <summary>
        /// Writes any id-to-list map to the debug log, including the root-to-children object map.
        /// </summary>
        private void LogEffAdMembership(IDictionary<int, IList<int>> membership)
        {
            var sb = new StringBuilder("Logging effective administrator membership:\r\n");
            sb.AppendLine("(adminId, [memberIds])");
            foreach (var pair in membership)
                sb.AppendLine(string.Format("({0}, [{1}])", pair.Key,
                    string.Join(",", pair.Value.Select(_ => _.ToString()).ToArray())));
            _log.Debug(sb);
        }

        /// <summary>
        /// Gathers the child lists of every root whose id is among the elevated ids. An elevated id
        /// that is not a root key adds nothing. For example, elevated {0} with map {0: [0, 2]}
        /// gives [0, 2].
        /// </summary>
        private IList<int> FindEffectiveSharedObjects(IList<int> elevatedObjectIds,
            IDictionary<int, IList<int>> spObjects)
        {
            var retVal = new List<int>();
            var ids = elevatedObjectIds.ToHashSet();
            _log.Debug("FindEffectiveSharedObjects");
            LogEffAdMembership(spObjects);
            _log.Debug("SpElevatedObjects: " +
                       string.Join(",", elevatedObjectIds.Select(_ => _.ToString()).ToArray()));
            foreach (var element in spObjects)
                if (ids.Contains(element.Key))
                    retVal.AddRange(element.Value);
            _log.Debug("EveryoneSharedObjects(InitObjectIds): " +
                       string.Join(",", retVal.Select(_ => _.ToString()).ToArray()));
            return retVal;
        }

        /// <summary>
        /// A direct principal assignment counts only when its resolved principal is in the set the
        /// bag derives from the membership map. A group assignment is checked with its SpGroupId as
        /// given, with no resolver and no membership filter. The HashSet adds each object once
        /// however many assignments grant it.
        /// </summary>
        private IList<int> GetGrantedObjects(IEnumerable<Entity.SiteCollection.PrincipalPermissions> principalRoleAsses,
            IEnumerable<Entity.SiteCollection.SPGroupPermission> groupRoleAsses,
            IDictionary<int, ICollection<int>> groupMemberOf, MembershipBag membershipBag, TransitResolver transitResolver)
        {
            var retVal = new HashSet<int>();
            var principalAndParentIds = membershipBag.GetPrincipalsAndParents(groupMemberOf);
            foreach (var principalRoleAss in principalRoleAsses)
            {
                var principalId = transitResolver.GetPrincipalId(principalRoleAss.PrincipalId);
                if (principalAndParentIds.Contains(principalId))
                    if (IsAccessToObjectAllowed(this._disableInheritanceLevelIds, groupMemberOf, principalRoleAss.SpObjectId, principalRoleAss.LevelId,
                            principalId))
                        retVal.Add(principalRoleAss.SpObjectId);
            }

            foreach (var groupRoleAss in groupRoleAsses)
                if (IsAccessToObjectAllowed(this._disableInheritanceLevelIds, groupMemberOf, groupRoleAss.SpObjectId, groupRoleAss.SpLevelId,
                        groupRoleAss.SpGroupId))
                    retVal.Add(groupRoleAss.SpObjectId);
            return retVal.ToList();
        }

        /// <summary>
        /// A principal that is itself a disable-inheritance id is checked for the level directly.
        /// Any other principal is checked through each disable-inheritance id whose member list
        /// contains it; the first one allowed decides, and with none access is denied. The object
        /// id plays no part in the decision.
        /// </summary>
        private bool IsAccessToObjectAllowed(ICollection<int> disabledInheritanceLevels,
            IDictionary<int, ICollection<int>> parentPrincipalIds, int objectId, int levelId, int principalId)
        {
            if (disabledInheritanceLevels.Contains(principalId))
            {
                if (this._scPermissionCalculator.IsAccessAllowedToObject(principalId, levelId))
                    return true;
            }
            else
            {
                var parentPrincipalId = default(int);
                foreach (var parentPrincipalId1 in FindParentPrincipalIds(principalId, disabledInheritanceLevels, parentPrincipalIds))
                {
                    parentPrincipalId = parentPrincipalId1;
                    if (this._scPermissionCalculator.IsAccessAllowedToObject(parentPrincipalId, levelId))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the disable-inheritance ids whose entry in the map contains the principal, in
        /// their enumeration order. Ids with no entry are skipped, and the list is empty when
        /// nothing matches.
        /// </summary>
        private IList<int> FindParentPrincipalIds(int principalId, ICollection<int> disableInheritanceLevelIds,
            IDictionary<int, ICollection<int>> parentPrincipalIds)
        {
            int candidateId;
            var disabledIds = new List<int>();
            foreach (var candidateId1 in disableInheritanceLevelIds)
            {
                candidateId = candidateId1;
                if (parentPrincipalIds.TryGetValue(candidateId, out var principalIds)
                    && principalIds.Contains(principalId)) disabledIds.Add(candidateId);
            }

            return disabledIds;
        }

        /// <summary>
        /// Registers each snapshot SP group membership in the shared bag, with the member id
        /// resolved and the group id used as is. It then asks the bag for effective membership over
        /// the given ids.
        /// </summary>
        private IDictionary<int, ICollection<int>> ComputeEffectiveAdMemberOf(MembershipBag membershipBag,
            ICollection<int> adIds, IEnumerable<Entity.SiteCollection.SPGroupMembership> spGroupMemberships, TransitResolver transitResolver)
        {
            var spGroupMemberShip = default(Entity.SiteCollection.SPGroupMembership);
            foreach (var spGroupMemberShip1 in spGroupMemberships)
            {
                spGroupMemberShip = spGroupMemberShip1;
                var spGroupId = transitResolver.GetPrincipalId(spGroupMemberShip.PrincipalId);
                membershipBag.AddMemberOfSpGroup(spGroupId, spGroupMemberShip.SpGroupId);
            }

            return membershipBag.ComputeEffectiveMemberOf(adIds, false);
        }

        /// <summary>
        /// The result is keyed by the root's original object id and lists the original ids of the
        /// policy-passing objects under that root.
        /// </summary>
        private IDictionary<int, IList<int>> ComputeEffectiveSpObjects(IEnumerable<SPObject> objects,
            Func<SPObject, bool> policy)
        {
            var parents = ComputeParents(objects, policy);
            Print(parents);
            return MapChidlToParent(parents);
        }

        private void Print(IDictionary<int, int> parents)
        {
            var sb = new StringBuilder("Parents (id, parentId) ->\r\n");
            sb.AppendLine("(objId, parentId)");
            foreach (var element in parents)
                sb.AppendLine(string.Format("{0}, {1}", element.Key, element.Value));
            _log.Debug(sb);
        }

        /// <summary>
        /// Undoes the +1 shift: the root value minus one becomes the key, and a positive key minus
        /// one is added as a child. Rejected objects have negative keys, so they create the root
        /// entry but are not listed, and a root may end up with an empty list. For example, {1:1,
        /// -2:1, 3:1} gives {0: [0, 2]}.
        /// </summary>
        private IDictionary<int, IList<int>> MapChidlToParent(IDictionary<int, int> effectiveParents)
        {
            var spObjects = new Dictionary<int, IList<int>>();
            foreach (var element in effectiveParents)
            {
                var parentId = element.Value - 1;
                if (!spObjects.TryGetValue(parentId, out var children))
                {
                    children = new List<int>();
                    spObjects.Add(parentId, children);
                }

                if (element.Key > 0)
                    children.Add(element.Key - 1);
            }

            return spObjects;
        }

        /// <summary>
        /// Keys are the object id plus one, negated when the policy rejects the object; the shift
        /// lets id 0 carry a sign. Values are the unsigned key of the permission root. A repeated
        /// object id makes Dictionary.Add throw.
        /// </summary>
        private IDictionary<int, int> ComputeParents(IEnumerable<SPObject> objects, Func<SPObject, bool> policy)
        {
            var retVal = new Dictionary<int, int>();
            foreach (var obj in objects)
            {
                var sign = default(int);
                if (policy(obj))
                    sign = 1;
                else
                    sign = -1;
                // For example, Id 0 accepted gives key 1, and Id 1 rejected gives key -2.
                var id = (obj.Id + 1) * sign;
                var parentId = obj.ParentId + 1;
                // An object with unique permissions is its own root, so it maps to the unsigned
                // form of its key. An inheriting object takes its parent's root, and the parent is
                // looked up under both signs because it may have been rejected. If the parent has
                // not been seen yet, the object falls back to its direct parent, which the loop
                // below resolves to its root.
                if (obj.HasUniquePermissions) retVal.Add(id, Math.Abs(id));
                else if (retVal.TryGetValue(parentId, out var pp))
                    retVal.Add(id, pp);
                else if (retVal.TryGetValue(-1 * parentId, out pp))
                    retVal.Add(id, pp);
                else retVal.Add(id, parentId);
            }

            // This pass resolves fallbacks left by objects listed before their parent. Each value
            // is followed under either sign until it reaches a root, whose value equals itself, or
            // an id with no entry. For example, Id 2 (key 3) seen before Id 1 (key -2 mapping to
            // 1) first maps to 2. The walk then finds -2 mapping to 1, and 1 is a root, so key 3
            // becomes 1.
            var tmp = default(int);
            foreach (var item in retVal.ToList())
            {
                var parentId = item.Value;
                var parentId2 = -1 * parentId;
                while (retVal.TryGetValue(parentId, out tmp) || retVal.TryGetValue(parentId2, out tmp))
                {
                    if (tmp == Math.Abs(parentId))
                        break;
                    parentId = tmp;
                    parentId2 = -1 * parentId;
                }

                // When the walk stops at an id with no entry, that id is kept, so an object whose
                // ancestor is missing from the snapshot gets that missing id as its root.
                retVal[item.Key] = parentId;
            }

            return retVal;
        }
    }
}
