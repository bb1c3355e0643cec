/*
 * Finds the top-level groups of a group-membership graph. Process is called once per snapshot
 * group and adds the group and its members to a node graph shared by id, keeping a set of
 * candidate roots. GetRoots then walks each candidate, drops groups found on a membership cycle
 * and adds ids taken from that cycle. Time spent in Process calls is summed and logged when
 * GetRoots runs.
 */
using Ellavan.Common.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.O365.AzureAd.StateInTime
{
    internal class GroupTreeRootProvider
    {
        /// <summary>
        /// Never reset, so it holds the total time of all Process calls.
        /// </summary>
        private readonly Stopwatch stopwatch;
        /// <summary>
        /// A group becomes a candidate when it is first seen as a processed group, not as a member,
        /// and may leave when a later group lists it.
        /// </summary>
        private readonly Dictionary<Guid, Node> treeRoots = new Dictionary<Guid, Node>();
        private readonly Dictionary<Guid, Node> graph = new Dictionary<Guid, Node>();

        public GroupTreeRootProvider()
        {
            stopwatch = new Stopwatch();
        }

        public IEnumerable<Guid> GetRoots()
        {
            var sw = new Stopwatch();
            sw.Start();
            var result = GetRootsCore();
            sw.Stop();
            Trace.TraceInformation("Postprocessing timespan: {0}ms ({1}min)", sw.ElapsedMilliseconds, sw.Elapsed.TotalMinutes);
            return result;
        }

        private IEnumerable<Guid> GetRootsCore()
        {
            Trace.TraceInformation("Preparing initial data timespan: {0}ms ({1}min)", stopwatch.ElapsedMilliseconds, stopwatch.Elapsed.TotalMinutes);
            var rootIds = new HashSet<Guid>();

            var validTreeRoots = new List<Node>();
            var otherTreeNodes = new List<Guid>();

            // The walker runs the lambda for the root with an empty path, then for every child it
            // reaches, with the path from the root down to that child's parent.
            foreach (var item in treeRoots)
            {
                rootIds.Add(item.Key);
                TreeWalker.Walk(item.Value, (node, path) =>
                {
                    var cycle = new List<Node>();
                    var cycleStart = new List<Guid>();
                    bool found = false;

                    // If the node's id is already on the path, the nodes from that ancestor down
                    // form a cycle. Example: path R, A, B with node A gives cycle A, B; B is
                    // queued for removal here and A just below.
                    foreach (var pathNode in path)
                    {
                        if (found)
                        {
                            cycle.Add(pathNode);
                            otherTreeNodes.Add(pathNode.Guid);
                        }
                        else if (pathNode.Guid == node.Guid)
                        {
                            found = true;
                            cycle.Add(pathNode);
                            cycleStart.Add(pathNode.Guid);
                        }
                    }

                    // A single entry means a group that is its own direct member, which is not
                    // handled as a cycle.
                    if (cycle.Count > 1)
                    {
                        otherTreeNodes.AddRange(cycleStart);
                        // Works on clones, so the graph's own nodes stay unchanged; each of the
                        // cycle.Count passes adds the clone of the list's second entry and then
                        // applies ShiftLeft.
                        for (int i = 0; i < cycle.Count; i++)
                        {
                            var clone = cycle[0].Clone();
                            var next = cycle[1].Clone();
                            clone.Children.Remove(next);
                            next.Parents.Clear();
                            cycle = ListExtensions.ShiftLeft(cycle, 1);
                            validTreeRoots.Add(next);
                        }
                    }
                });
            }

            // Removal runs after all walks and before the cycle ids are added back, so an id in
            // both lists stays in the result.
            foreach (var item in otherTreeNodes)
            {
                rootIds.Remove(item);
            }

            foreach (var validRoot in validTreeRoots)
            {
                rootIds.Add(validRoot.Guid);
            }

            return rootIds;
        }

        public void Process(Snapshot.Group e)
        {
            stopwatch.Start();
            ProcessGroup(e);
            stopwatch.Stop();
        }

        private void ProcessGroup(Snapshot.Group e)
        {
            Node parent, child;

            // True when the group was already in the graph, for example because an earlier group
            // listed it as a member; such a group is not added as a root.
            var graphContainsGroup = false;
            if (!graph.TryGetValue(e.ObjectId, out parent))
            {
                parent = new Node(e.ObjectId);
                graph.Add(parent.Guid, parent);
                treeRoots.Add(parent.Guid, parent);
            }
            else
            {
                graphContainsGroup = true;
            }

            var memberIds = e.MembersEx;
            foreach (var member in memberIds)
            {
                if (!graph.TryGetValue(member.ObjectId, out child))
                {
                    child = new Node(member.ObjectId);
                    graph.Add(member.ObjectId, child);
                }

                child.Parents.Add(parent);
                parent.Children.Add(child);

                // A root that is listed as a member leaves the roots only when it is not the group
                // itself and the group was new in this call. Example: B processed first is a root;
                // a new group A listing B removes it.
                if (treeRoots.TryGetValue(member.ObjectId, out child))
                {
                    var isMemberOfSelf = member.ObjectId == parent.Guid;
                    if (!isMemberOfSelf && graphContainsGroup == false)
                    {
                        treeRoots.Remove(member.ObjectId);
                    }
                }
            }
        }

        private static void AddOrUpdateDictionary(IEnumerable<Guid> roots, HashSet<Guid> rootIds)
        {
            foreach (var id in roots)
            {
                if (rootIds.Contains(id))
                    continue;

                rootIds.Add(id);
            }
        }

        /// <summary>
        /// Equality and hash code use only the id, so sets and List.Remove match nodes by id.
        /// </summary>
        private sealed class Node : ICloneable<Node>
        {
            private readonly Guid Id;
            private readonly List<Node> children = new List<Node>();
            private readonly HashSet<Node> parents = new HashSet<Node>();

            public Node(Guid id)
            {
                Id = id;
            }

            public Guid Guid => Id;

            public List<Node> Children => children;

            public HashSet<Node> Parents => parents;

            public Node Clone()
            {
                var clone = new Node(Guid);
                clone.Children.AddRange(Children);

                foreach(var parent in Parents)
                {
                    clone.Parents.Add(parent);
                }

                return clone;
            }

            public override bool Equals(object obj)
            {
                var node = obj as Node;
                return node != null ? EqualsCore(node) : false;
            }

            public bool EqualsCore(Node other)
            {
                return (this.Id == other.Guid);
            }

            public override int GetHashCode()
            {
                return Guid.GetHashCode();
            }
        }

        private static class TreeWalker
        {
            public static void Walk(Node node, Action<Node, IEnumerable<Node>> action)
            {
                var visited = new HashSet<Guid>();
                var path = new List<Node>();
                action(node, path);
                Walk(node, action, visited, path);
            }

            /// <summary>
            /// Adding this node to the caller's set keeps the caller from descending into a later
            /// child with the same id, while the copy carries ancestors and walked siblings
            /// downward. The action runs for every child, even one not descended into, which is how
            /// cycles reach the lambda.
            /// </summary>
            private static void Walk(Node node, Action<Node, IEnumerable<Node>> action, ICollection<Guid> visited, IEnumerable<Node> path)
            {
                var branchVisited = new HashSet<Guid>(visited);
                branchVisited.Add(node.Guid);
                visited.Add(node.Guid);

                var branchPath = new List<Node>(path);
                branchPath.Add(node);

                foreach (var child in node.Children)
                {
                    action(child, branchPath);

                    if (!branchVisited.Contains(child.Guid))
                    {
                        Walk(child, action, branchVisited, branchPath);
                    }
                }
            }
        }
    }
}
