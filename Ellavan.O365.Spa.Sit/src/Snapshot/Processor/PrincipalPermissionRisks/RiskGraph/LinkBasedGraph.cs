/*
 * Holds an in-memory graph of principals keyed by integer id, where each LinkedGraphNode keeps
 * links to its child nodes. A transit id is an extra key that points to an existing node instance.
 * Principals must be added before memberships and transit aliases, because both of those skip ids
 * that are not yet present. ProcessChildren walks breadth-first below a node, and Dispose clears
 * the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.RiskGraph
{
    internal class LinkBasedGraph : IRiskGraph
    {
        private readonly Dictionary<int, LinkedGraphNode> _nodesDictionary;
        private bool _isDisposed;

        public LinkBasedGraph(int capacity)
        {
            // Capacity is only the initial size; transit aliases can grow the dictionary beyond
            // it.
            _nodesDictionary = new Dictionary<int, LinkedGraphNode>(capacity);
            _isDisposed = false;
        }

        /// <summary>
        /// Unknown ids give null instead of throwing, so callers must check the result.
        /// </summary>
        public IPrincipalNode GetNode(int id) => _nodesDictionary.ContainsKey(id) 
            ? _nodesDictionary[id] 
            : null;

        public void Add(Principal principal)
        {
            var value = Throw.IfNullElseReturn(principal, nameof(principal));
            // Dictionary.Add throws ArgumentException if the id is already a key, whether it is a
            // duplicate principal or a clashing transit id.
            _nodesDictionary.Add(principal.Id, new LinkedGraphNode(principal));
        }

        public void AddTransitPrincipal(int transitId, int principalId)
        {
            // A transit alias whose target principal is absent, for example one the factory
            // filtered out, is dropped without an error.
            if (!_nodesDictionary.ContainsKey(principalId))
            {return;}

            // The same node object is now reached by two keys. With principal 5 and transit 100,
            // GetNode(5) and GetNode(100) return one node, and enumerating the graph yields that
            // node twice.
            _nodesDictionary.Add(transitId, _nodesDictionary[principalId]);
        }

        public void AddRange(IEnumerable<Principal> principals)
        {
            foreach (var principal in principals)
            {
                Add(principal);
            }
        }

        public void AddMembership(int parentId, int childId)
        {
            // If either end of the membership is absent, the link is dropped, so chains that pass
            // through filtered principals are cut.
            if (!_nodesDictionary.ContainsKey(childId) || !_nodesDictionary.ContainsKey(parentId))
            {return;}

            var parentNode = _nodesDictionary[parentId];
            var childNode = _nodesDictionary[childId];

            // Nothing stops the same pair from being linked twice; ProcessChildren's visited set
            // keeps such duplicates out of its output.
            parentNode.AddChild(childNode);
        }

        public IEnumerable<Principal> GetChildren(int parentId)
        {
            if (!_nodesDictionary.ContainsKey(parentId))
            {
                return Enumerable.Empty<Principal>();
            }

            // Only direct children are returned, and Select evaluates lazily.
            return _nodesDictionary[parentId].Children.Select(node => node.Principal);
        }

        public bool TryGetPrincipal(int principalId, out Principal principal)
        {
            if (!_nodesDictionary.ContainsKey(principalId))
            {
                principal = null;
                return false;
            }

            principal = _nodesDictionary[principalId].Principal;
            return true;
        }

        /// <summary>
        /// Produces a sequence of result based on provided delegate.
        /// </summary>
        /// <param name="principalNode">IPrincipalNode entry point. func will be applied to all childrens of this node.</param>
        /// <param name="resultSelector">Func that apply transformation for resulted sequnce. </param>
        /// <param name="selector">Func that defines whether or not node will be included in resulted sequence.</param>
        /// <returns>Resulted sequence.</returns>
        public IEnumerable<T> ProcessChildren<T>(IPrincipalNode principalNode, Func<Principal, T> resultSelector, Func<Principal, bool> selector)
        {
            // Visits are tracked by Principal.Id, not by dictionary key, so a node reached through
            // an alias still counts once, and cycles stop.
            var visitedNodesId = new HashSet<int>();
            var queue = new Queue<IPrincipalNode>();

            // This is an iterator, so a null principalNode only throws when enumeration starts.
            // The start node itself is yielded only if a cycle leads back to it.
            foreach (var node in principalNode.Children)
            {
                queue.Enqueue(node);
            }

            while (queue.Any())
            {
                var node = queue.Dequeue();
                
                // A node that fails the selector is not yielded and its children are not queued,
                // which prunes that branch. With A→B→C and the selector false for B, neither B nor
                // C is returned unless C is reachable by another path. A rejected node is not
                // marked visited, so it is tested again if it is reached again.
                if (visitedNodesId.Contains(node.Principal.Id) || !selector(node.Principal))
                {continue;}

                // Results come out lazily as the caller enumerates, and each new enumeration
                // repeats the walk from scratch.
                yield return resultSelector(node.Principal);

                visitedNodesId.Add(node.Principal.Id);

                foreach (var child in node.Children)
                {
                    queue.Enqueue(child);
                }
            }
        }

        public void Dispose()
        {
            // A second call throws ObjectDisposedException. The other members do not check the
            // flag and simply see an empty graph.
            if (!_isDisposed)
            {
                _nodesDictionary.Clear();
                _isDisposed = true;
            }
            else
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        public IEnumerator<IPrincipalNode> GetEnumerator()
        {
            // Yields one node per key, so aliased nodes appear once per key.
            foreach (var node in _nodesDictionary)
            {
                yield return node.Value;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
