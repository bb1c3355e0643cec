using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Services;

namespace Ellavan.Vma.SitProcessing.Snapshot
{
    /// <summary>
    /// Builds nested-set trees: each node gets a LeftIndex before its children and a RightIndex
    /// after them, so a node's descendants are exactly the nodes whose indices fall strictly
    /// between its own.
    /// </summary>
    public class NestedSetsBuilder
    {
        /// <summary>
        /// Builds a tree of memberships.
        /// </summary>
        /// <param name="rootGroups">Groups that are not members of others from the snapshot.</param>
        /// <param name="cycleGroups">Groups that are members of others and become leafs when checking membership tree 
        /// depth-first from all groups with the definitions of root and cycle groups.
        /// This is to reduce unnecessary recursion. Every root group is built up until termination check.</param>
        public static List<TreeNode> BuildMembershipTrees(HashSet<SitObject> rootGroups, HashSet<SitObject> cycleGroups)
        {
            var result = new List<TreeNode>();

            foreach (var group in rootGroups)
            {
                // With PropagatedChildren null the null-coalescing yields false, so the group is
                // kept. It is skipped only when the set exists and holds no user.
                if (!group.PropagatedChildren?.Any(childObject => childObject.IsUser())??false)
                {
                    // Skip empty groups.
                    TraceHelper.TraceVerbose($@"Group {group.Path} is skipped as there are not propagated users inside.");
                    continue;
                }

                // group.PropagatedChildren is null if snapshot type is Structure.
                var nestedSetTree = BuildTree(group, new HashSet<string>(), 0).Item1;

                // Play safe and check that we don't create empty groups.
                if (nestedSetTree.Children.Any())
                    result.Add(nestedSetTree);
            }

            // Cycle groups are handled after the root groups so that those already reached through
            // a root group's propagated children can be skipped.
            foreach (var group in cycleGroups)
            {
                // Check that we haven't added group when traversing the root groups tree.
                if (result.Any(tree => tree.SitObject.PropagatedChildren?.Contains(group) ?? false))
                {
                    // Skip cycle group as we already have it as a child in the root group's membership tree.
                    TraceHelper.TraceVerbose($@"Group {group.Path} was skipped as we have already placed it into another group.");
                    continue;
                }

                var nestedSetTree = BuildTree(group, new HashSet<string>(), 0).Item1;

                // Play safe and check that we don't create empty groups.
                if (nestedSetTree.Children.Any())
                    result.Add(nestedSetTree);
            }

            return result;
        }

        /// <summary>
        /// Builds a tree of VMs.
        /// </summary>
        /// <param name="parent">Root VM.</param>
        public static TreeNode BuildVMTree(SitObject parent)
        {
            return BuildTree(parent, 0).Item1;
        }

        /// <summary>
        /// Returns the node and the last sequence number used, so the caller goes on numbering from
        /// there. A single VM with no VM-hierarchy children gets Left 1 and Right 2.
        /// </summary>
        private static ValueTuple<TreeNode, int> BuildTree(SitObject sitObject, int sequence)
        {
            // Initialize new node.
            var dummyTreeNode = new TreeNode
            {
                SitObject = sitObject
            };

            TreeNode node = dummyTreeNode;

            // Pre-increment, so the first node of a tree starts at 1 when the call passes 0.
            node.LeftIndex = ++sequence;

            // Create new sets for children
            foreach (var child in sitObject.Children.Where(mr => mr.IsVMHierarchy))
            {
                var nested = BuildTree(child, sequence);
                node.Children.Add(nested.Item1);
                // The child's RightIndex becomes the new counter, so the next sibling's LeftIndex
                // follows it. Two leaf children under a root give root 1..6 and children 2..3 and
                // 4..5.
                sequence = nested.Item2;
            }

            // Increase sequence for the current node.
            sequence++;

            node.RightIndex = sequence;

            return new ValueTuple<TreeNode, int>(node, sequence);
            }

        /// <summary>
        /// groupsAlreadyBuilt is shared across the whole recursion of one tree. A group path is
        /// expanded at most once, which ends cycles in membership, while non-group children are
        /// always added.
        /// </summary>
        private static ValueTuple<TreeNode, int> BuildTree(SitObject sitObject, HashSet<string> groupsAlreadyBuilt,  int sequence)
        {
            // Initialize new node.
            var dummyTreeNode = new TreeNode
            {
                SitObject = sitObject
            };

            TreeNode node = dummyTreeNode;

            sequence++;
            node.LeftIndex = sequence;

            // Create new sets for children
            foreach (var child in sitObject.Children)
            {
                if (child.IsGroup())
                {
                    // Check that we haven't build nested set yet.
                    if (!groupsAlreadyBuilt.Add(child.Path))
                        continue;
                    
                    var nested = BuildTree(child, groupsAlreadyBuilt, sequence);
                    node.Children.Add(nested.Item1);
                    sequence = nested.Item2;
                }
                else
                {
                    var nested = BuildTree(child, groupsAlreadyBuilt, sequence);
                    node.Children.Add(nested.Item1);
                    sequence = nested.Item2;
                }
            }

            // Increase sequence for the current node.
            sequence++;

            node.RightIndex = sequence;

            return new ValueTuple<TreeNode, int>(node, sequence);
        }

        private static ValueTuple<TreeNode, int> BuildTree(SitObject sitObject, Func<SitObject, TreeNode, int> forEachChild, HashSet<string> groupsAlreadyBuilt, int sequence)
        {
            // Initialize new node.
            var dummyTreeNode = new TreeNode
            {
                SitObject = sitObject
            };

            TreeNode node = dummyTreeNode;

            node.LeftIndex = ++sequence;

            // The callback must add the children itself and return the last sequence it used. The
            // RightIndex is then set one past that value.
            sequence = forEachChild(sitObject, dummyTreeNode);

            // Increase sequence for the current node.
            sequence++;

            node.RightIndex = sequence;

            return new ValueTuple<TreeNode, int>(node, sequence);
        }

        /// <summary>
        /// The root is visited at level 0 and its children from level 1. With deepFirst false, each
        /// level's siblings are visited before any of their own children.
        /// </summary>
        public static void VisitTree(TreeNode root, Action<TreeNode, int> visitor, bool deepFirst = true)
        {
            visitor(root, 0);
            continueVisitingTree(root, visitor, 0, deepFirst);
        }

        /// <summary>
        /// In breadth mode the children are visited in the first loop and their subtrees only in
        /// the second, so a node's grandchildren come after all of its siblings.
        /// </summary>
        public static void continueVisitingTree(TreeNode parent, Action<TreeNode, int> visitor, int level, bool deepFirst)
        {
            level++;

            foreach (var node in parent.Children)
            {
                visitor(node, level);

                if (!deepFirst)
                    continue;
                
                continueVisitingTree(node, visitor, level, deepFirst);
            }

            if (deepFirst)
                return;

            foreach (var node in parent.Children)
            {
                continueVisitingTree(node, visitor, level, false);
            }
        }

        public class TreeNode
        {
            /// <summary>
            /// LeftIndex and RightIndex are set only by NestedSetsBuilder, and Parent is never
            /// assigned there.
            /// </summary>
            public int LeftIndex;
            public int RightIndex;
            public SitObject SitObject;
            public TreeNode Parent;
            public List<TreeNode> Children = new List<TreeNode>();
            
        }
    }
}
