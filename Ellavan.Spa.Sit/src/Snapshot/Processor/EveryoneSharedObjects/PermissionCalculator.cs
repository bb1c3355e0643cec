/*
 * Computes a principal's effective allow and deny permission masks from a list of policy
 * definitions. Policies are first grouped by zone, with every allow mask and every deny mask of
 * the same zone ORed together. The per-zone pairs are then merged, applying the AllZones entry on
 * top of each ordinary zone. Allow becomes the union over zones of what each zone (plus AllZones)
 * allows minus what it denies, and deny becomes what every ordinary zone denies plus the AllZones
 * deny. Finally the allow mask is narrowed to the requested permission; the class keeps no state
 * between calls.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Processor.EveryoneSharedObjects
{
    internal class PermissionCalculator
    {
        /// <summary>
        /// Runs three stages in fixed order (group by zone, merge zones, narrow allow), each
        /// consuming the previous stage's output.
        /// </summary>
        public PoliciesEffectivePermissions GetPrincipalPoliciesEffectivePermissions(int principalId, IList<PolicyDefinition> policies, Permission permissionToCheck)
        {
            IDictionary<Zone, Permissions> zoneToPermissionsMap = ExtractAllowDenyMasks(policies);
            Permissions combinedPermissions = CombinePermissions(zoneToPermissionsMap);
            Permissions filteredByNeededCheck = FilterPermissionsByNeededCheck(combinedPermissions, permissionToCheck);
            return new PoliciesEffectivePermissions(principalId, filteredByNeededCheck.Allow, filteredByNeededCheck.Deny);
        }

        private Permissions FilterPermissionsByNeededCheck(Permissions permissions, Permission permissionToCheck)
        {
            var allow = permissions.Allow & permissionToCheck;
            // because we are checking effective permissions, deny is not impacted (i.e. deny stays same as combined)
            return new Permissions(allow, permissions.Deny);
        }

        /// <summary>
        /// Example: zone A has allow 0b0011 and deny 0b0100, zone B has allow 0b0100 and deny
        /// 0b0110, and AllZones has allow 0b1000 and deny 0b0001. Zone A gives deny 0b0100 and
        /// allow 0b1011 &amp; ~0b0101 = 0b1010. Zone B narrows deny to 0b0100 &amp; 0b0110 = 0b0100
        /// and adds 0b1100 &amp; ~0b0111 = 0b1000, so allow stays 0b1010. The final deny is 0b0100
        /// | 0b0001 = 0b0101. Because only AND and OR accumulate, dictionary order does not change
        /// the result.
        /// </summary>
        private Permissions CombinePermissions(IDictionary<Zone, Permissions> zoneToPermissionsMap)
        {
            // Without an AllZones policy, empty masks are used so the formulas below need no
            // separate branch.
            if (zoneToPermissionsMap.TryGetValue(Zone.AllZones, out Permissions permissionsWithAllZonePermissions) == false)
            {
                permissionsWithAllZonePermissions = new Permissions(Permission.EmptyMask, Permission.EmptyMask);
            }

            var allow = Permission.EmptyMask;
            var deny = Permission.EmptyMask;
            // Seeds deny from the first ordinary zone so later zones only intersect it with real
            // zone deny masks.
            var firstOccurence = true;
            // all permissions without AllZones(All policies)
            foreach (var pair in zoneToPermissionsMap)
            {
                if (pair.Key == Zone.AllZones)
                {
                    continue;
                }

                // For the first occurence(zone) deny permissions are copied as is.
                // For the rest of zones only the deny shared with the current zone stays.
                deny = firstOccurence ? pair.Value.Deny : IntersectDeny(deny, pair.Value, permissionsWithAllZonePermissions);
                allow = AddAllowFromAllZones(allow, pair.Value, permissionsWithAllZonePermissions);
                firstOccurence = false;
            }

            // Reached when there are only AllZones policies or none at all: allow becomes the
            // AllZones allow minus the AllZones deny.
            if (firstOccurence)
            {
                allow = AddAllowFromAllZones(allow, permissionsWithAllZonePermissions, permissionsWithAllZonePermissions);
            }
            return CreateNewPermissionWithFilteredDeny(deny, allow, permissionsWithAllZonePermissions);
        }

        private Permissions CreateNewPermissionWithFilteredDeny(Permission preparedDeny, Permission allow, Permissions checkedPermisison)
        {
            Permission deny = CalculateFilteredDeny(preparedDeny, checkedPermisison);
            return new Permissions(allow, deny);
        }

        private Permission RemoveAllZonesAllowFromDeny(Permission deny, Permissions allZonesPermission)
        {
            return (deny | allZonesPermission.Allow) & ~allZonesPermission.Deny;
        }

        /// <summary>
        /// The AllZones deny is added after the cross-zone intersection, so it applies even when
        /// the ordinary zones disagree.
        /// </summary>
        private Permission CalculateFilteredDeny(Permission deny, Permissions allZonesPermission)
        {
            return deny | allZonesPermission.Deny;
        }

        /// <summary>
        /// Each zone contributes independently. A bit denied in one zone is not removed if another
        /// zone already allowed it, since the result is ORed into the accumulated mask.
        /// </summary>
        private Permission AddAllowFromAllZones(Permission allow, Permissions nextPermissions, Permissions checkedPermissions)
        {
            // M1 | (M2 | M5) & ~(M3 | M4)
            // M1 - Allow accumulated so far
            // M2 - Allow permissions of the current zone
            // M5 - Allow permissions for AllZone
            // M3 - Deny permissions of the current zone
            // M4 - Deny permissions for AllZone
            return allow | ((nextPermissions.Allow | checkedPermissions.Allow) & ~(nextPermissions.Deny | checkedPermissions.Deny));
        }

        /// <summary>
        /// A bit survives only if every ordinary zone seen so far denies it.
        /// </summary>
        private Permission IntersectDeny(Permission deny, Permissions nextPermissions, Permissions allZonesPermissions)
        {
            return deny & nextPermissions.Deny;
        }

        private IDictionary<Zone, Permissions> ExtractAllowDenyMasks(IList<PolicyDefinition> policiesToCheck)
        {
            var zonesToDenyMap = new Dictionary<Zone, Permission>();
            var zonesToAllowMap = new Dictionary<Zone, Permission>();
            foreach (var policy in policiesToCheck)
            {
                AccumulateDenyInZone(zonesToDenyMap, policy);
                AccumulateAllowInZone(zonesToAllowMap, policy);
            }

            return CreatePermisisonsPerZoneMap(zonesToAllowMap, zonesToDenyMap);;
        }

        private static IDictionary<Zone, Permissions> CreatePermisisonsPerZoneMap(Dictionary<Zone, Permission> zonesToAllowMap, Dictionary<Zone, Permission> zonesToDenyMap)
        {
            var zonesToPermissionsMap = new Dictionary<Zone, Permissions>();
            foreach (var zoneToAllowPair in zonesToAllowMap)
            {
                // The indexer cannot miss, because ExtractAllowDenyMasks adds each policy's zone
                // to both maps and so they hold the same keys.
                zonesToPermissionsMap.Add(zoneToAllowPair.Key, new Permissions(zoneToAllowPair.Value, zonesToDenyMap[zoneToAllowPair.Key]));
            }

            return zonesToPermissionsMap;
        }

        private void AccumulateDenyInZone(Dictionary<Zone, Permission> zonesToDenyMap, PolicyDefinition policy)
        {
            AccumulateMaskInZone(zonesToDenyMap, policy, policyItem => policyItem.DenyMask);
        }

        private void AccumulateAllowInZone(Dictionary<Zone, Permission> zonesToAllowMap, PolicyDefinition policy)
        {
            AccumulateMaskInZone(zonesToAllowMap, policy, policyItem => policyItem.AllowMask);
        }

        /// <summary>
        /// Serves both the allow and the deny map despite the parameter name. Repeated zones are
        /// ORed: two policies in one zone allowing 0b0001 and 0b0010 yield 0b0011.
        /// </summary>
        private void AccumulateMaskInZone(Dictionary<Zone, Permission> zonesToAllowMap, PolicyDefinition policy, Func<PolicyDefinition, Permission> maskSelector)
        {
            if (zonesToAllowMap.ContainsKey(policy.Zone))
            {
                zonesToAllowMap[policy.Zone] = zonesToAllowMap[policy.Zone] | maskSelector(policy);
                return;
            }
            zonesToAllowMap.Add(policy.Zone, maskSelector(policy));
        }

        /// <summary>
        /// Immutable allow/deny pair, used both per zone and for the merged result.
        /// </summary>
        private sealed class Permissions
        {

            private readonly Permission _allow;
            private readonly Permission _deny;
            public Permissions(Permission allow, Permission deny)
            {
                _allow = allow;
                _deny = deny;
            }

            public Permission Allow
            {
                get { return _allow; }
            }

            public Permission Deny
            {
                get { return _deny; }
            }
        }
    }
}
