/*
 * Numbers a BasicGroup hierarchy as nested sets. One counter, stepped by gap, runs depth-first and
 * gives each NsGroup its Left on entry and its Right on exit. CreateTree handles the root,
 * BuildTree recurses with the counter passed by ref, and a set of GUIDs on the current path stops
 * cycles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.SitProcessing.Snapshot
{
    /// <summary>
    /// http://en.wikipedia.org/wiki/Nested_set_model
    /// </summary>
    public class NestedSetsGroupTreeCreator
    {
        private readonly int gap;

        /// <summary>
        /// Example with gap 1: a root with one leaf child gets Left 1 and Right 4, and the child
        /// gets 2 and 3.
        /// </summary>
        public NestedSetsGroupTreeCreator(int gap = 1)
        {
            this.gap = gap;
        }

        public NsGroup CreateTree(BasicGroup group)
        {
            var treeGroup = ConvertBasicGroup(group);

            var counter = gap;

            treeGroup.Left = counter;

            if (treeGroup.GroupType > 0)
            {
                treeGroup.LastKnownSecurityDisabledId = treeGroup.Left;
            }

            foreach (var childGroup in group.ChildGroups)
            {
                // The path holds only the root, so a child that points back at the root is
                // skipped.
                var processed = new HashSet<Guid> {group.ObjectGuid};
                if (!processed.Add(childGroup.ObjectGuid)) continue;

                var childNsGroup = BuildTree(childGroup, treeGroup, processed, ref counter);
                treeGroup.ChildGroups.Add(childNsGroup);
            }

            counter += gap;
            treeGroup.Right = counter;

            return treeGroup;
        }

        private NsGroup BuildTree(BasicGroup group, NsGroup parentNsGroup, HashSet<Guid> processed, ref int counter)
        {
            var treeGroup = ConvertBasicGroup(group);

            counter = counter + gap;
            treeGroup.Left = counter;

            // The node inherits its parent's marker, and its own Left replaces it when its
            // GroupType is above zero.
            treeGroup.LastKnownSecurityDisabledId = parentNsGroup.LastKnownSecurityDisabledId;
            if (treeGroup.GroupType > 0)
            {
                treeGroup.LastKnownSecurityDisabledId = treeGroup.Left;
            }

            foreach (var childGroup in group.ChildGroups)
            {
                // Each child gets its own copy of the path, so only cycles are cut; a group
                // reached by two paths appears twice, with different numbers.
                var currentLoopProcessed = new HashSet<Guid>(processed);
                if (!currentLoopProcessed.Add(childGroup.ObjectGuid)) continue;
                var childNsGroup = BuildTree(childGroup, treeGroup, currentLoopProcessed, ref counter);
                treeGroup.ChildGroups.Add(childNsGroup);
            }

            counter = counter + gap;

            treeGroup.Right = counter;
            return treeGroup;
        }

        private static NsGroup ConvertBasicGroup(BasicGroup group)
        {
            var newGroup = new NsGroup {ObjectGuid = group.ObjectGuid};
            group.Properties.All(pair =>
            {
                newGroup.Properties[pair.Key] = pair.Value;
                return true;
            });
            // The member list is shared by reference, not copied.
            newGroup.ChildMembers = group.ChildMembers;
            newGroup.GroupType = group.GroupType;
            return newGroup;
        }
    }
}
