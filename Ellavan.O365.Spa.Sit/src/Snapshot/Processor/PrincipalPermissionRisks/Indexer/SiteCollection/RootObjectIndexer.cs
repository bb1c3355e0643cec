/*
 * Builds the set of risky permissions that principals hold on site collection root objects, by
 * merging three permission sources into one index keyed by principal and object. The principals
 * listed as filtered, plus their children in the risk graph, are gathered first, and any of them
 * found on a permission gets the full mask instead of its permission level's mask. Each permission
 * grants its mask to its principal and to the descendants the risk graph yields for it. Masks for
 * the same principal and object are combined with bitwise OR. The risk expert decides both which
 * principals are stored and which combined masks are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.Tenant;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.RiskGraph;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.SiteCollection
{
    /// <summary>
    /// Holds only the constructor inputs, so each call to GetIndexedRootObjects starts from an
    /// empty index and reads the site collection again.
    /// </summary>
    internal class RootObjectIndexer
    {
        private readonly IRiskGraph _riskGraph;

        private readonly IRiskExpert _riskExpert;

        /// <summary>
        /// Principal ids whose principals, together with their graph children, receive
        /// Permissions.FullMask on every root permission they appear in.
        /// </summary>
        private readonly IEnumerable<int> _filteredRootObjectPrincipalIds;

        private readonly IEnumerable<ObjectPrincipalPermission> _ownerObjectPrincipalPermissions;

        private readonly IEnumerable<ObjectPrincipalPermission> _principalPermissions;

        /// <summary>
        /// Maps permission level ids to masks; ids missing from it resolve to
        /// Permissions.EmptyMask.
        /// </summary>
        private readonly Dictionary<int, Permissions> _permissionLevelMasks;

        private readonly bool _excludeAClaimPrincipals;

        private readonly bool _excludeGroups;

        private readonly bool _excludeOffice365Groups;

        private readonly ISiteCollectionReader _siteCollectionReader;

        /// <summary>
        /// Fixed mask whose bits are cleared from every computed mask when _excludeAClaimPrincipals
        /// is set.
        /// </summary>
        private readonly Permissions _exceptionPermissions = (Permissions)9223090355585216510ul;

        public RootObjectIndexer(
            ISiteCollectionReader siteCollectionReader,
            IRiskExpert riskExpert, 
            IRiskGraph riskGraph,
            Dictionary<int, Permissions> permissionLevelMasks, 
            IEnumerable<int> filteredRootObjectPrincipalIds,
            IEnumerable<ObjectPrincipalPermission> ownerObjectPrincipalPermissions,
            IEnumerable<ObjectPrincipalPermission> principalPermissions,
            bool excludeGroups,
            bool excludeAClaimPrincipals,
            bool excludeOffice365Groups)
        {
            // Every reference argument is null-checked here, so the other methods use these fields
            // without further checks; the three flags are stored as given.
            _siteCollectionReader = Throw.IfNullElseReturn(siteCollectionReader, nameof(siteCollectionReader));
            _riskGraph = Throw.IfNullElseReturn(riskGraph, nameof(riskGraph));
            _ownerObjectPrincipalPermissions = Throw.IfNullElseReturn(ownerObjectPrincipalPermissions, nameof(ownerObjectPrincipalPermissions));
            _principalPermissions = Throw.IfNullElseReturn(principalPermissions, nameof(principalPermissions));
            _permissionLevelMasks = Throw.IfNullElseReturn(permissionLevelMasks, nameof(permissionLevelMasks));
            _riskExpert = Throw.IfNullElseReturn(riskExpert, nameof(riskExpert));
            _filteredRootObjectPrincipalIds = Throw.IfNullElseReturn(filteredRootObjectPrincipalIds, nameof(filteredRootObjectPrincipalIds));
            _excludeGroups = excludeGroups;
            _excludeAClaimPrincipals = excludeAClaimPrincipals;
            _excludeOffice365Groups = excludeOffice365Groups;
        }

        /// <summary>
        /// The excluded set is built before indexing because ConvertToRiskPermissions reads it for
        /// every permission. It is also handed back to the caller through the out parameter. The
        /// three sources are merged with OR, so their order does not change the result.
        /// </summary>
        public HashSet<ObjectPrincipalEffectivePermission> GetIndexedRootObjects(out HashSet<int> excludedPrincipalsOfRootNode)
        {
            // The comparer supplies key equality, so pairs with the same principal and object ids
            // share one entry and their masks are merged.
            var rootObjectPermissions = new Dictionary<PrincipalIdObjectIdPair, Permissions>(new PrincipalIdObjectIdPairComparer());

            excludedPrincipalsOfRootNode = GetEffectiveRootNodeExcludedPrincipals();

            var siteRootOwnerObjectPrincipalPermissions = _siteCollectionReader.GetPrincipalPermissions()
                .Select(x => new ObjectPrincipalPermission(x.LevelId, x.PrincipalId, x.SpoObjectId));

            IndexRootObjectPermissionSet(siteRootOwnerObjectPrincipalPermissions, rootObjectPermissions, excludedPrincipalsOfRootNode);
            IndexRootObjectPermissionSet(_ownerObjectPrincipalPermissions, rootObjectPermissions, excludedPrincipalsOfRootNode);
            IndexRootObjectPermissionSet(_principalPermissions, rootObjectPermissions, excludedPrincipalsOfRootNode);

            // Filtering happens after every source is merged, so the risk check sees the combined
            // mask. For example, level masks 0x1 and 0x4 on the same pair are tested as 0x5.
            return rootObjectPermissions.Where(IsPermissionLevelOfInterest).Select(CreateRootObjectPermission).ToHashSet();
        }

        private void IndexRootObjectPermissionSet(IEnumerable<ObjectPrincipalPermission> filterRootObjectPermissions,
            Dictionary<PrincipalIdObjectIdPair, Permissions> rootObjectPermissions,
            HashSet<int> excludedPrincipalsOfRootNode)
        {
            foreach (var permission in filterRootObjectPermissions)
            {
                // Principals missing from the risk graph are skipped. Neither they nor any
                // descendants are indexed.
                var principalNode = _riskGraph.GetNode(permission.PrincipalId);

                if (principalNode == null)
                {
                    continue;
                }

                if (!IsPrincipalTypeOfInterest(principalNode.Principal))
                {
                    continue;
                }

                // Only the principal's own id is looked up. Descendants reached through
                // AddDescendantPermissions get whatever mask the parent received, including
                // FullMask.
                var principalMemberOfPermissionLevel = excludedPrincipalsOfRootNode.Contains(principalNode.Principal.Id);
                Permissions principalPermissionMask = ConvertToRiskPermissions(permission.LevelId, principalMemberOfPermissionLevel);

                AddPrincipalObjectPermission(principalNode.Principal, permission.SpoObjectId, principalPermissionMask, rootObjectPermissions);
                AddDescendantPermissions(principalNode, permission.SpoObjectId, principalPermissionMask, rootObjectPermissions);
            }
        }

        /// <summary>
        /// Add given <see cref="Principal"/> and rootObject pair to index with <see cref="Permissions"/> related to given permission level
        /// </summary>
        private void AddPrincipalObjectPermission(
            Principal principal, 
            int objectId, 
            Permissions principalPermission, 
            Dictionary<PrincipalIdObjectIdPair, Permissions> rootObjectPermissions)
        {
            // Principals the risk expert rejects are never stored. A rejected parent still passes
            // its mask to its descendants, because AddDescendantPermissions runs independently.
            if (!_riskExpert.IsRiskPrincipal(principal))
            {
                return;
            }

            var principalObjectPair = new PrincipalIdObjectIdPair(principal.Id, objectId);

            // When the pair already exists, the new bits are OR-ed in, so a principal that both
            // holds a permission directly and inherits one through a parent ends up with the union
            // of both masks.
            if (rootObjectPermissions.ContainsKey(principalObjectPair))
            {
                rootObjectPermissions[principalObjectPair] |= principalPermission;
            }
            else
            {
                rootObjectPermissions.Add(principalObjectPair, principalPermission);
            }
        }

        /// <summary>
        /// Index rights from higher permission levels of given parent principal that are inherited by descendant principals 
        /// </summary>
        private void AddDescendantPermissions(
            IPrincipalNode parentPrincipalNode, 
            int rootObjectId, 
            Permissions parentPermissionMask, 
            Dictionary<PrincipalIdObjectIdPair, Permissions> rootObjectPermissions)
        {
            // Each principal the graph yields under the parent, after the same type filter, is
            // offered the parent's mask on the same root object.
            foreach (var principal in _riskGraph.ProcessChildren(parentPrincipalNode, x => x, IsPrincipalTypeOfInterest))
            {
                AddPrincipalObjectPermission(principal, rootObjectId, parentPermissionMask, rootObjectPermissions);
            }
        }

        /// <summary>
        /// Convert permission level identifier into <see cref="Permissions"/> that represents principal permissions on the object
        /// </summary>
        private Permissions ConvertToRiskPermissions(
            int permissionLevelId, 
            bool principalMemberOfPermissionLevel)
        {
            // Membership overrides the level lookup entirely. For example, a member with level id
            // 7 gets FullMask even if 7 is absent from _permissionLevelMasks. A non-member with
            // that unmapped id gets EmptyMask.
            var principalPermissionMask = principalMemberOfPermissionLevel 
                ? Permissions.FullMask 
                : ObtainPermissionLevelMask(permissionLevelId);

            if (_excludeAClaimPrincipals)
            {
                // The clearing runs after the FullMask choice, so even members of the filtered set
                // lose these bits.
                principalPermissionMask &= ~_exceptionPermissions;
            }

            return principalPermissionMask;
        }

        /// <summary>
        /// Obtain <see cref="Permissions"/> that represents permission level with specified id.
        /// If permission level with given id is not found, empty <see cref="Permissions"/> returned.
        /// </summary>
        /// <param name="permissionLevelId">Id of permission level that should be mapped to <see cref="Permissions"/></param>
        private Permissions ObtainPermissionLevelMask(int permissionLevelId)
        {
            return _permissionLevelMasks.ContainsKey(permissionLevelId) 
                ? _permissionLevelMasks[permissionLevelId]
                : Permissions.EmptyMask;
        }

        private bool IsPrincipalTypeOfInterest(Principal principal)
        {
            // If either flag is set, every principal passes. With both flags false, Office 365
            // groups are left out, and so is everything beneath them in AddDescendantPermissions.
            if (_excludeOffice365Groups || _excludeGroups)
            {
                return true;
            }
            return !principal.IsOffice365Group;
        }

        private HashSet<int> GetEffectiveRootNodeExcludedPrincipals()
        {
            var excludedPrincipals = new HashSet<int>();
            foreach (var filteredRootObjectPrincipalId in _filteredRootObjectPrincipalIds)
            {
                // Ids that the graph cannot resolve are skipped. The set holds principal.Id values
                // from the graph, not the raw filtered ids.
                if (!_riskGraph.TryGetPrincipal(filteredRootObjectPrincipalId, out var principal))
                {
                    continue;
                }

                excludedPrincipals.Add(principal.Id);

                // Children are added alongside their parent. Since the set is a HashSet, a
                // principal reached through several filtered ids appears once.
                var principalWithChildren = _riskGraph.GetChildren(principal.Id).Select(x => x.Id);
                excludedPrincipals.AddRange(principalWithChildren);
            }

            return excludedPrincipals;
        }

        private bool IsPermissionLevelOfInterest(KeyValuePair<PrincipalIdObjectIdPair, Permissions> obtainedPermissions)
        {
            // An entry whose combined mask the risk expert does not consider risky is dropped from
            // the result, even though it was indexed.
            return _riskExpert.IsRiskPermission(obtainedPermissions.Value);
        }

        private static ObjectPrincipalEffectivePermission CreateRootObjectPermission(KeyValuePair<PrincipalIdObjectIdPair, Permissions> obtainedPermissions)
        {
            // The effective permission is built in object, principal, mask order from the pair
            // key. This reverses the principal-then-object order of PrincipalIdObjectIdPair.
            return new ObjectPrincipalEffectivePermission(obtainedPermissions.Key.ObjectId, obtainedPermissions.Key.PrincipalId, obtainedPermissions.Value);
        }
    }
}
