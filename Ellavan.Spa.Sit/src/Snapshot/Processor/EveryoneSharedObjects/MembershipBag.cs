/*
 * Stores group membership as two adjacency maps from a principal id to the ids it is a member of,
 * one for AD groups and one for SP groups. It computes transitive closures over them. Callers add
 * edges with AddMemberOf and AddMemberOfSpGroup, may call TrimExcess once loading is done, and
 * then query effective membership by breadth-first search. Clear empties the maps for reuse.
 */
using System.Collections.Generic;

namespace Ellavan.Spa.Sit.Snapshot.Processor.EveryoneSharedObjects
{
    
    class MembershipBag 
    {
        # region compact dictionary presentation. keys are int ids
        private readonly Dictionary<int, List<int>> _adMemberOf = new Dictionary<int, List<int>>();
        private readonly Dictionary<int, List<int>> _spMemberOf = new Dictionary<int, List<int>>();
        #endregion
        
        //
        // Optimize memory usage
        //
        public void TrimExcess()
        {
            foreach (var list in _adMemberOf.Values)
            {
                list.TrimExcess();
            }

            foreach (var list in _spMemberOf.Values)
            {
                list.TrimExcess();
            }
        }
        
        /// <summary>
        /// Duplicate edges are not filtered, so adding the same pair twice stores the id twice. The
        /// searches below skip repeats through their visited sets.
        /// </summary>
        public void AddMemberOf(int principalId, int sidId)
        {
            AddMembership(principalId, sidId, _adMemberOf);
        }

        public void AddMemberOfSpGroup(int principalId, int sidId)
        {
            AddMembership(principalId, sidId, _spMemberOf);
        }

        private static void AddMembership(int principalId, int sidId, 
            Dictionary<int, List<int>> dictionary)
        {
            if (!dictionary.TryGetValue(principalId, out List<int> principalList))
            {
                principalList = new List<int>();

                dictionary.Add(principalId, principalList);
            }

            principalList.Add(sidId);
        }

        /// <summary>
        /// Only principals with at least one recorded edge appear; an id that occurs only as a
        /// parent is left out. A new set is built on each read.
        /// </summary>
        public ICollection<int> PrincipalCollection
        {
            get
            {
                var result = new HashSet<int>();

                result.UnionWith(this._adMemberOf.Keys);
                result.UnionWith(this._spMemberOf.Keys);

                return result;
            }
        }

        /// <summary>
        /// SP memberships are always cleared. Passing true keeps the AD map, and false clears both
        /// maps.
        /// </summary>
        public void Clear(bool adOnly)
        {
            _spMemberOf.Clear();

            if (adOnly)
            {
                return;
            }

            _adMemberOf.Clear();
        }

        /// <summary>
        /// The visited set doubles as the result, so cycles terminate and each id is queued once.
        /// The start id is included only if a chain leads back to it: with 1→[2] and 2→[3,1], the
        /// result for 1 is {2,3,1}.
        /// </summary>
        public ICollection<int> ComputeEffectiveAdMemberOf(int principalId)
        {
            var effectiveMemberOf = new HashSet<int>();

            var queue = new Queue<int>();
            queue.Enqueue(principalId);

            while (queue.Count > 0)
            {
                var id = queue.Dequeue();

                if (_adMemberOf.TryGetValue(id, out List<int> list))
                {
                    foreach (var parentId in list)
                    {
                        if (!effectiveMemberOf.Contains(parentId))
                        {
                            effectiveMemberOf.Add(parentId);
                            queue.Enqueue(parentId);
                        }
                    }
                }
            }

            return effectiveMemberOf;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if principalIds contains the same id twice.
        /// </summary>
        public IDictionary<int, ICollection<int>> ComputeEffectiveAdMemberOf(ICollection<int> principalIds)
        {
            var membership = new Dictionary<int, ICollection<int>>();

            foreach (var principalId in principalIds)
            {
                membership.Add(principalId, ComputeEffectiveAdMemberOf(principalId));
            }

            return membership;
        }

        /// <summary>
        /// Flattens the given principals and all their transitive AD parents into one set.
        /// </summary>
        public HashSet<int> GetEffectiveAdMemberOf(ICollection<int> principalIds)
        {
            var membership = ComputeEffectiveAdMemberOf(principalIds);

            return GetPrincipalsAndParents(membership);
        }

        public IDictionary<int, ICollection<int>> ComputeEffectiveMemberOf(ICollection<int> principalIds, bool spGroupsOnly)
        {
            var membership = new Dictionary<int, ICollection<int>>();

            foreach (var principalId in principalIds)
            {
                membership.Add(principalId, ComputeEffectiveMemberOf(principalId, spGroupsOnly));
            }

            return membership;
        }
        
        /// <summary>
        /// Both maps are walked from every reached id, AD edges before SP edges, with one visited
        /// set across both so each id is queued once. SP parents are always added to the result. AD
        /// parents are added only when spGroupsOnly is false, but they are still traversed, so SP
        /// groups reached through an AD group count. With 1 in AD group 10 and 10 in SP group 20,
        /// spGroupsOnly true gives {20} and false gives {10,20}.
        /// </summary>
        public ICollection<int> ComputeEffectiveMemberOf(int principalId, bool spGroupsOnly)
        {
            var effectiveMemberOf = new HashSet<int>();
            var originalMemberOf = new HashSet<int>();

            var queue = new Queue<int>();
            queue.Enqueue(principalId);

            while (queue.Count > 0)
            {
                var id = queue.Dequeue();

                // iterate through AD-groups
                if (_adMemberOf.TryGetValue(id, out List<int> list))
                {
                    foreach (var parentId in list)
                    {
                        if (!originalMemberOf.Contains(parentId))
                        {
                            originalMemberOf.Add(parentId);

                            if (!spGroupsOnly)
                            {
                                effectiveMemberOf.Add(parentId);
                            }

                            queue.Enqueue(parentId);
                        }
                    }
                }

                // iterate through SP-groups
                if (_spMemberOf.TryGetValue(id, out list))
                {
                    foreach (var parentId in list)
                    {
                        if (!originalMemberOf.Contains(parentId))
                        {
                            originalMemberOf.Add(parentId);
                            effectiveMemberOf.Add(parentId);
                            queue.Enqueue(parentId);
                        }
                    }
                }
            }

            return effectiveMemberOf;
        }

        /// <summary>
        /// Keys are added even when their collection is empty, so every queried principal appears
        /// in the result.
        /// </summary>
        public HashSet<int> GetPrincipalsAndParents(IDictionary<int, ICollection<int>> dictionary)
        {
            var parentIds = new HashSet<int>();

            foreach (var pair in dictionary)
            {
                parentIds.Add(pair.Key);

                foreach (var sidId in pair.Value)
                {
                    parentIds.Add(sidId);
                }
            }

            return parentIds;
        }
    }
}
