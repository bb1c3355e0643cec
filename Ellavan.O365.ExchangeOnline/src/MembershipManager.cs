/*
 * Reads and edits nested group membership, treating a group as security or distribution from its
 * ObjectType text alone. The two queries walk members through PrincipalVisitor and collect results
 * in closure state. The removal path recurses over Members by hand, deletes non-security member
 * groups in place and tracks Guids so loops end.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ActiveDirectory.Services.Principal;
using Ellavan.Common.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ellavan.O365.ExchangeOnline
{
    internal class MembershipManager
    {
        /// <summary>
        /// Returns null with nothing changed when the root isn't security-enabled; otherwise prunes
        /// the tree in place and returns the same instance.
        /// </summary>
        internal static Group RemoveDistribution(Group group)
        {
            if (!IsSecurityEnabled(group))
                return null;

            List<Group> distributionMembers = new List<Group>();
            RemoveDistribution(group, distributionMembers);

            return group;
        }

        /// <summary>
        /// True only if the visited members include both a security-enabled group and a
        /// non-security group; non-group members are ignored.
        /// </summary>
        internal static bool IsSecurityAndDistributionGroupChain(Group group)
        {
            bool hasDistribution = false;
            bool hasSecurity = false;
            PrincipalVisitor.Visit(
                group,
                            (member, groups) =>
                            {
                                var memberGroup = member as Group;
                                if (memberGroup != null)
                                {
                                    var isSecurityEnabled = IsSecurityEnabled(memberGroup);
                                    hasSecurity |= isSecurityEnabled;
                                    hasDistribution |= !isSecurityEnabled;
                                }
                            });

            return hasSecurity && hasDistribution;
        }

        /// <summary>
        /// Keeps only non-group principals, deduplicated by Guid in first-seen order, so a user
        /// under two nested groups appears once.
        /// </summary>
        internal static Collection<SecurityPrincipal> GetEffectiveMembers(Group group)
        {
            Collection<SecurityPrincipal> result = new Collection<SecurityPrincipal>();
            HashSet<Guid> visitedPrincipals = new HashSet<Guid>();

            PrincipalVisitor.Visit(group,
                (member, groups) =>
                {
                    if (member is Group)
                        return;

                    if (!visitedPrincipals.Add(member.Guid))
                        return;
                    result.Add(member);
                });

            return result;
        }

        private static void RemoveDistribution(Group group, ICollection<Group> removedGroups)
        {
            HashSet<Guid> visitedGroups = new HashSet<Guid>();
            RemoveDistribution(group, visitedGroups, removedGroups);
        }

        private static void RemoveDistribution(Group group, ICollection<Guid> visitedGroups, ICollection<Group> removedGroups)
        {
            Group memberGroup;
            // groups copies the ancestors and adds this group, and each child adds its own Guid to
            // it on entry, so loops back to an ancestor and repeated children are skipped.
            HashSet<Guid> groups = new HashSet<Guid>(visitedGroups) { group.Guid };
            visitedGroups.Add(group.Guid);
            // Walks backward so RemoveAt(i) shifts only handled entries: dropping B from [A, B, C]
            // leaves A at index 0 for the next step.
            for (int i = @group.Members.Count - 1; i >= 0; i--)
            {
                memberGroup = @group.Members[i] as Group;
                if (memberGroup == null || groups.Contains(memberGroup.Guid))
                    continue;

                if (!IsSecurityEnabled(memberGroup))
                {
                    removedGroups.Add(memberGroup);
                    @group.Members.RemoveAt(i);
                    continue;
                }

                RemoveDistribution(memberGroup, groups, removedGroups);
            }
        }

        /// <summary>
        /// For example, "globalSecurityGroup" qualifies, while "distributionGroup" lacks
        /// "Security"; the match ignores case.
        /// </summary>
        public static bool IsSecurityEnabled(Group memberGroup)
        {
            return memberGroup.ObjectType.IndexOf("Security", StringComparison.OrdinalIgnoreCase) >= 0
                && !memberGroup.ObjectType.EqualsOrdinalIgnoreCase("group")
                && !memberGroup.ObjectType.EqualsOrdinalIgnoreCase("universalGroup");
        }
    }
}
