/*
 * Computes, for each principal of one web application, the effective permissions that its policies
 * produce. GetPrincipalEffectivePolicies runs a fixed pipeline. It keeps the principal policies of
 * that web app and joins them to permission policies through the link records held in the fields,
 * turning each match into a PolicyDefinition keyed by the policy's PrincipalId. It then folds
 * those ids onto resolved principal ids through a TransitResolver, adds the policies of related
 * ids to each principal, and passes each principal's list to PermissionCalculator.
 * PolicyDefinition is the immutable record carried between these steps.
 */
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Sit.Snapshot.Processor.EveryoneSharedObjects.UserPolicy;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;

namespace Ellavan.Spa.Sit.Snapshot.Processor.EveryoneSharedObjects
{

    class PoliciesPermissionCalculator
    {
        private ILog _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Link records that join a principal policy (UserPolicy) to a permission policy
        /// (PermissionPolicy); MapPppToPp reads them to build the join.
        /// </summary>
        private readonly IEnumerable<PrincipalPolicyPermission> _principalPolicyPermissions;
        /// <summary>
        /// Source of grant and deny masks; GetEffectivePolicies walks them in order and matches
        /// them by Id against the link map.
        /// </summary>
        private readonly IEnumerable<PermissionPolicy> _permissionPolicies;
        /// <summary>
        /// Read only by GetPoliciesForPrincipals; the main pipeline takes its principal policies as
        /// a parameter instead.
        /// </summary>
        private readonly IEnumerable<PrincipalPolicy> _princialPolicies;
        /// <summary>
        /// Created once per instance and reused for every principal in GetEffectivePermission.
        /// </summary>
        private readonly PermissionCalculator _permissionCalculator;

        public PoliciesPermissionCalculator(IEnumerable<PrincipalPolicy> principalPolicies, IEnumerable<PermissionPolicy> permissionPolicies, IEnumerable<PrincipalPolicyPermission> principalPolicyPermissions)
        {
            _principalPolicyPermissions = principalPolicyPermissions;
            _permissionPolicies = permissionPolicies;
            _princialPolicies = principalPolicies;
            _permissionCalculator = new PermissionCalculator();
        }

        /// <summary>
        /// The order matters because each step consumes the previous step's keys. Filtering comes
        /// first so that links to other web apps' policies never join. Normalizing comes before
        /// merging so that the lookups in groupToPrincipals use resolved ids. The result has
        /// exactly one entry per key of groupToPrincipals.
        /// </summary>
        public IDictionary<int, PoliciesEffectivePermissions> GetPrincipalEffectivePolicies(int webAppId, IList<PrincipalPolicy> princialPolicies, IDictionary<int, ICollection<int>> groupToPrincipals, TransitResolver resolver, Permission pd)
        {
            IList<PrincipalPolicy> filtredPolicies = FilterPoliciesForWebApp(webAppId, princialPolicies);
            IDictionary<int, List<PolicyDefinition>> policiesForTransitPrincipals = GetPoliciesForTransitPrincipals(filtredPolicies);
            IDictionary<int, List<PolicyDefinition>> normalizedForReal = NormalizedForReal(policiesForTransitPrincipals, resolver);
            IDictionary<int, List<PolicyDefinition>> principalPoliciesWithMerged = MergePolicyForPrincipals(normalizedForReal, groupToPrincipals);
            return GetEffectivePermission(principalPoliciesWithMerged, pd);
        }

        /// <summary>
        /// Several transit ids that resolve to the same principal have their lists concatenated.
        /// For example, if transit ids 7 and 9 both resolve to 3, the output holds one entry, 3,
        /// with 7's definitions followed by 9's. An id with no mapping keeps its own value.
        /// </summary>
        private IDictionary<int, List<PolicyDefinition>> NormalizedForReal(IDictionary<int, List<PolicyDefinition>> policiesForTransitPrincipals, TransitResolver resolver)
        {
            Dictionary<int, List<PolicyDefinition>> ret = new Dictionary<int, List<PolicyDefinition>>();
            foreach (KeyValuePair<int, List<PolicyDefinition>> transitVsPolicies in policiesForTransitPrincipals)
            {
                int principalId = resolver.GetPrincipalId(transitVsPolicies.Key);
                List<PolicyDefinition> resPolicies;
                if (!ret.TryGetValue(principalId, out resPolicies))
                {
                    resPolicies = new List<PolicyDefinition>();
                    ret.Add(principalId, resPolicies);
                }
                resPolicies.AddRange(transitVsPolicies.Value);
            }
            return ret;
        }

        /// <summary>
        /// Keeps, in their original order, the constructor's principal policies whose PrincipalId
        /// resolves to a member of principalIds; nothing is deduplicated.
        /// </summary>
        public IList<PrincipalPolicy> GetPoliciesForPrincipals(HashSet<int> principalIds, TransitResolver resolver)
        {
            List<PrincipalPolicy> ret = new List<PrincipalPolicy>();
            foreach (PrincipalPolicy policy in _princialPolicies)
            {
                int principalId = resolver.GetPrincipalId(policy.PrincipalId);
                if (!principalIds.Contains(principalId))
                {
                    continue;
                }
                ret.Add(policy);
            }
            return ret;
        }

        private IList<PrincipalPolicy> FilterPoliciesForWebApp(int webAppId, IList<PrincipalPolicy> princialPolicies)
        {
            return princialPolicies.Where(x => x.WebAppId == webAppId).ToList();
        }

        [Obsolete]
        public bool IsAllPrincipalsDeniedByPolicies(IList<PermissionPolicy> permissionPolicies)
        {
            return true;
        }

        /// <summary>
        /// Takes two passes: it first collects the ids of permission policies linked to any queried
        /// principal policy, then returns the permission policies with those ids in input order.
        /// </summary>
        [Obsolete]
        public IList<PermissionPolicy> GetPermissionPoliciesByPrincipalPoliciesIds(HashSet<int> queryIds, IEnumerable<PrincipalPolicyPermission> principalPolicyPermissions, IEnumerable<PermissionPolicy> permissionPolicies)
        {
            HashSet<int> grabPermissions = new HashSet<int>();
            List<PermissionPolicy> ret = new List<PermissionPolicy>();
            foreach (PrincipalPolicyPermission ppp in principalPolicyPermissions)
            {
                if (!queryIds.Contains(ppp.UserPolicy))
                {
                    continue;
                }
                grabPermissions.Add(ppp.PermissionPolicy);
            }

            foreach (PermissionPolicy permissionPolicy in permissionPolicies)
            {
                if (!grabPermissions.Contains(permissionPolicy.Id))
                {
                    continue;
                }
                ret.Add(permissionPolicy);
            }
            return ret;
        }

        [Obsolete]
        public bool IsAllWebApplicationPermissionsDisabled(Permission operationPermission)
        {
            return Permission.EmptyMask == operationPermission;
        }



        /// <summary>
        /// Builds one entry per input key; the input is a dictionary, so its keys are unique and
        /// Add cannot hit a duplicate.
        /// </summary>
        private IDictionary<int, PoliciesEffectivePermissions> GetEffectivePermission(IDictionary<int, List<PolicyDefinition>> transitPolicies, Permission operationPermission)
        {
            Dictionary<int, PoliciesEffectivePermissions> allPolicies = new Dictionary<int, PoliciesEffectivePermissions>();
            foreach (KeyValuePair<int, List<PolicyDefinition>> transitVsPropability in transitPolicies)
            {
                PoliciesEffectivePermissions transitEffectivePermissions = _permissionCalculator.GetPrincipalPoliciesEffectivePermissions(transitVsPropability.Key, transitVsPropability.Value, operationPermission);
                allPolicies.Add(transitVsPropability.Key, transitEffectivePermissions);
            }
            return allPolicies;
        }

        /// <summary>
        /// The keys of the second map decide the output. Each key gets its own policies plus those
        /// stored under every id in its collection. Ids without policies add nothing, and
        /// principals that have policies but are absent from this map are dropped. An id listed
        /// twice contributes its policies twice.
        /// </summary>
        private IDictionary<int, List<PolicyDefinition>> MergePolicyForPrincipals(IDictionary<int, List<PolicyDefinition>> principalPolicies, IDictionary<int, ICollection<int>> principalToGroup)
        {
            Dictionary<int, List<PolicyDefinition>> ret = new Dictionary<int, List<PolicyDefinition>>();
            foreach (KeyValuePair<int, ICollection<int>> principalVsGroup in principalToGroup)
            {
                List<PolicyDefinition> policies = new List<PolicyDefinition>();
                if (principalPolicies.ContainsKey(principalVsGroup.Key))
                {
                    policies.AddRange(principalPolicies[principalVsGroup.Key]);
                }
                foreach (int groupId in principalVsGroup.Value)
                {
                    List<PolicyDefinition> groupPolicies;
                    if (principalPolicies.TryGetValue(groupId, out groupPolicies))
                    {
                        policies.AddRange(groupPolicies);
                    }
                }

                ret.Add(principalVsGroup.Key, policies);
            }
            return ret;
        }

        private IDictionary<int, List<PolicyDefinition>> GetPoliciesForTransitPrincipals(IList<PrincipalPolicy> princialPolicies)
        {
            // ToDictionary throws if two of the filtered principal policies share an Id.
            IDictionary<int, PrincipalPolicy> principalPolicies = princialPolicies.ToDictionary(add => add.Id, add => add);
            IDictionary<int, List<int>> pppToPpMap = MapPppToPp(_principalPolicyPermissions, principalPolicies);
            return GetEffectivePolicies(principalPolicies, pppToPpMap, _permissionPolicies);
        }

        /// <summary>
        /// The outer loop runs over permission policies, so each principal's list follows the order
        /// of permissionPolicies, and unlinked permission policies are skipped.
        /// </summary>
        private IDictionary<int, List<PolicyDefinition>> GetEffectivePolicies(IDictionary<int, PrincipalPolicy> principalPolicies, IDictionary<int, List<int>> pppToPpMap, IEnumerable<PermissionPolicy> permissionPolicies)
        {
            Dictionary<int, List<PolicyDefinition>> ret = new Dictionary<int, List<PolicyDefinition>>();

            foreach (PermissionPolicy permissionPolicy in permissionPolicies)
            {
                List<int> pps;
                if (!pppToPpMap.TryGetValue(permissionPolicy.Id, out pps))
                {
                    continue;
                }

                foreach (int pp in pps)
                {
                    // This lookup cannot miss, because MapPppToPp records only principal policy
                    // ids that are keys of principalPolicies.
                    PrincipalPolicy principalPolicy = principalPolicies[pp];
                    int principaId = principalPolicy.PrincipalId;
                    List<PolicyDefinition> collect;
                    if (!ret.TryGetValue(principaId, out collect))
                    {
                        collect = new List<PolicyDefinition>();
                        ret.Add(principaId, collect);
                    }

                    // The zone comes from the principal policy and the masks from the permission
                    // policy; each link yields one definition.
                    PolicyDefinition policyDefinition = new PolicyDefinition(principalPolicy.PrincipalId, principalPolicy.Zone, permissionPolicy.GrantMask, permissionPolicy.DenyMask);
                    collect.Add(policyDefinition);

                }
            }

            return ret;
        }

        /// <summary>
        /// Maps each permission policy id to the principal policy ids linked to it. Links whose
        /// principal policy was filtered out, for instance one belonging to another web app, are
        /// skipped, and a repeated link adds the id again.
        /// </summary>
        private static IDictionary<int, List<int>> MapPppToPp(IEnumerable<PrincipalPolicyPermission> principalPolicyPermissions, IDictionary<int, PrincipalPolicy> principalPolicies)
        {
            Dictionary<int, List<int>> ret = new Dictionary<int, List<int>>();
            foreach (var principalPolicyPermission in principalPolicyPermissions)
            {
                if (!principalPolicies.ContainsKey(principalPolicyPermission.UserPolicy))
                {
                    continue;
                }
                List<int> list;
                if (!ret.TryGetValue(principalPolicyPermission.PermissionPolicy, out list))
                {
                    list = new List<int>();
                    ret.Add(principalPolicyPermission.PermissionPolicy, list);
                }
                list.Add(principalPolicyPermission.UserPolicy);
            }

            return ret;
        }
    }

    /// <summary>
    /// Immutable carrier of one principal's zone and its allow and deny masks, built in
    /// GetEffectivePolicies.
    /// </summary>
    class PolicyDefinition
    {
        private readonly int _principalId;
        private readonly Zone _zone;
        private readonly Permission _allowMask;
        private readonly Permission _denyMask;

        public PolicyDefinition(int principalId, Zone zone, Permission allowMask, Permission denyMask)
        {
            _principalId = principalId;
            _zone = zone;
            _allowMask = allowMask;
            _denyMask = denyMask;
        }

        public int PrincipalId
        {
            get { return _principalId; }
        }

        public Zone Zone
        {
            get { return _zone; }
        }

        public Permission AllowMask
        {
            get { return _allowMask; }
        }

        public Permission DenyMask
        {
            get { return _denyMask; }
        }
    }
}
