using System;
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Upload.Importer.Common
{
    /// <summary>
    /// Stores the membership graph of principals and groups and computes effective membership.
    /// </summary>
    public class MembershipBag
    {
        /// <summary>
        /// Principal id to the ids of the groups it directly belongs to; duplicates are kept, as
        /// AddMemberOf never checks for them.
        /// </summary>
        private Dictionary<int, List<int>> membership = new Dictionary<int, List<int>>();
        /// <summary>
        /// Principal id to the ids of the scoped groups it directly belongs to; cleared on its own
        /// by Clear.
        /// </summary>
        private Dictionary<int, List<int>> spGroupMembership = new Dictionary<int, List<int>>();

        public MembershipBag()
        {
        }

        /// <summary>
        /// Shrinks every member list to its count once loading is done, to release spare capacity.
        /// </summary>
        public void TrimExcess()
        {
            foreach(var value in membership.Values)
            {
                value.TrimExcess();
            }
            foreach(var value in spGroupMembership.Values)
            {
                value.TrimExcess();
            }
        }

        public void AddMemberOf(int principal, int group)
        {
            AddGroupMemberOrMemberOf(principal, group, membership);
        }

        public void AddMemberOfSpGroup(int principal, int group)
        {
            AddGroupMemberOrMemberOf(principal, group, spGroupMembership);
        }

        static void AddGroupMemberOrMemberOf(int principal, int group, Dictionary<int, List<int>> target)
        {
            List<int> groups;
            if(!target.TryGetValue(principal, out groups))
            {
                groups = new List<int>();
                target.Add(principal, groups);
            }
            groups.Add(group);
        }

        /// <summary>
        /// Returns a new set on each call, holding every principal with at least one entry in
        /// either map.
        /// </summary>
        public ICollection<int> PrincipalCollection
        {
            get
            {
                HashSet<int> set = new HashSet<int>();
                set.UnionWith(membership.Keys);
                set.UnionWith(spGroupMembership.Keys);
                return set;
            }
        }

        /// <summary>
        /// Scoped group membership is always dropped; regular membership only when scopedGroupOnly
        /// is false.
        /// </summary>
        public void Clear(bool scopedGroupOnly)
        {
            spGroupMembership.Clear();
            if(!scopedGroupOnly)
            {
                membership.Clear();
            }
        }

        /// <summary>
        /// Since the scpecification allows loop this implementation allows loops
        /// If scopedGroupOnly is true then only scoped group membership is included in the result.
        /// Otherwise whole membership list is computed, thus the list will contain redundant data.
        /// </summary>
        public ICollection<int> ComputeEffectiveMemberOf(int principal, bool scopedGroupOnly)
        {
            // Breadth-first walk; checkedGroups ensures each group is expanded once, so cycles end
            // the loop.
            var result = new HashSet<int>();
            var checkedGroups = new HashSet<int>();
            var groupsToCheck = new Queue<int>();
            groupsToCheck.Enqueue(principal);
            while(groupsToCheck.Count > 0)
            {
                int current = groupsToCheck.Dequeue();
                List<int> members;
                if (membership.TryGetValue(current, out members))
                {
                    foreach (var memberId in members)
                    {
                        //first we mark group as checked because if we encounter group again it means that it has been already checked
                        if (!checkedGroups.Contains(memberId))
                        {
                            //mark group as checked
                            checkedGroups.Add(memberId);
                            // Regular groups are still walked when scopedGroupOnly is true, so
                            // scoped groups reached through them still appear in the result.
                            if (!scopedGroupOnly)
                            {
                                result.Add(memberId);
                            }
                            groupsToCheck.Enqueue(memberId);
                        }
                    }

                }
                // Scoped groups share checkedGroups with regular ones, so a group reached first by
                // either path is not visited again.
                if (spGroupMembership.TryGetValue(current, out members))
                {
                    foreach(var memberId in members)
                    {
                        if(!checkedGroups.Contains(memberId))
                        {
                            checkedGroups.Add(memberId);
                            result.Add(memberId);
                            groupsToCheck.Enqueue(memberId);
                        }
                    }
                }
            }
            // Empty when the principal has no entries; the principal itself is added only if a
            // cycle leads back to it.
            return result;
        }
    }
}
