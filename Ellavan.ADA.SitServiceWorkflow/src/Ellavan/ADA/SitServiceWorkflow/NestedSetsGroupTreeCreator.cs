/*
 * Numbers a group tree in nested-sets order. A depth-first walk gives each group a Left value on
 * entry and a Right value on exit, both taken from one counter advanced by the gap, so every
 * descendant's range lies inside its ancestors'. Each group is reported after all its child
 * groups, right after its own members. A per-path guid set cuts membership loops.
 */
using BasicGroup = Ellavan.ADA.SitServiceWorkflow.BasicGroup;
using BasicMember = Ellavan.ADA.SitServiceWorkflow.BasicMember;
using System;
using System.Collections.Generic;
using Ellavan.Common.Services;

namespace Ellavan.ADA.SitServiceWorkflow
{
    /// <summary>
    /// LastKnownSecurityDisabledId holds the Left of the nearest group on the path, itself
    /// included, whose GroupType is positive, and stays zero when there is none.
    /// </summary>
    public struct NsGroup
    {
        public int Left { get; set; }
        public int Right { get; set; }
        public int LastKnownSecurityDisabledId { get; set; }
    }

    public class NestedSetsGroupTreeCreator
    {
        private readonly int _gap;

        public NestedSetsGroupTreeCreator(int gap = 1)
        {
            _gap = gap;
        }

        /// <summary>
        /// With gap 1, a root holding one childless group gives the child Left 2 and Right 3, and
        /// the root Left 1 and Right 4.
        /// </summary>
        public void ProcessTree(BasicGroup group, Action<BasicGroup, NsGroup> actionOnGroup, Action<BasicGroup, BasicMember> actionOnMember)
        {
            var rootL = _gap;
            NsGroup nsGroup = new NsGroup();
            nsGroup.Left = rootL;
            if (group.GroupType > 0)
            {
                nsGroup.LastKnownSecurityDisabledId = nsGroup.Left;
            }

            foreach (var childGroup in group.ChildGroups)
            {
                // A fresh set per top-level child, seeded with the root guid, so sibling branches
                // never block each other; a child equal to the root is skipped without a trace.
                var loopDetector = new HashSet<Guid>() { group.ObjectGuid };
                if (loopDetector.Add(childGroup.ObjectGuid))
                    ProcessTree(childGroup, nsGroup, loopDetector, actionOnGroup, actionOnMember, ref rootL);
            }

            foreach (var childMember in group.ChildMembers)
            {
                actionOnMember(group, childMember);
            }

            rootL += _gap;
            nsGroup.Right = rootL;
            actionOnGroup(group, nsGroup);
        }

        private void ProcessTree(BasicGroup group, NsGroup parentGroup, HashSet<Guid> loopDetector, Action<BasicGroup, NsGroup> actionOnGroup, 
            Action<BasicGroup, BasicMember> actionOnMember, ref int counter)
        {
            counter = counter + _gap;
            NsGroup nsGroup = new NsGroup();
			nsGroup.Left = counter;
            nsGroup.LastKnownSecurityDisabledId = parentGroup.LastKnownSecurityDisabledId;
            if (group.GroupType > 0)
			{
                nsGroup.LastKnownSecurityDisabledId = nsGroup.Left;
			}

            foreach (var childGroup in group.ChildGroups)
            {
                // Copied per branch, so a group reached through two different parents is numbered
                // under each, and only a guid already on the current path counts as a loop.
                HashSet<Guid> newLoopDetector = new HashSet<Guid>(loopDetector);
                if (newLoopDetector.Add(childGroup.ObjectGuid))
                    ProcessTree(childGroup, nsGroup, newLoopDetector, actionOnGroup, actionOnMember, ref counter);
                else TraceHelper.TraceDebug($"Groups loop detected for {childGroup.ObjectGuid}");
            }

            foreach (var childMember in group.ChildMembers)
            {
                actionOnMember(group, childMember);
            }
            counter = counter + _gap;
            nsGroup.Right = counter;
            actionOnGroup(group, nsGroup);
        }
    }
    
}
