/*
 * Finds, writes and removes a target config node at the end of a chain of intermediate nodes below
 * a given root. Each chain step and the target are described by an obtain policy that pairs a
 * lookup in a parent with a factory for a new node. Chain policies run in order, each starting
 * from the node the previous one produced. Intermediate nodes are disposed in a finally block when
 * the operation ends, while the root and any returned target are left to the caller.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes.Helpers
{
    public class ACNodeChainToTarget : IACNodeChainToTarget
    {
        private readonly IConfigServer _configServer;
        private readonly IACNodeObtainPolicy _targetPolicy;
        private readonly IEnumerable<IACNodeObtainPolicy> _chainPolicies;

        public ACNodeChainToTarget(IACNodeObtainPolicy targetPolicy, IEnumerable<IACNodeObtainPolicy> chainPolicies, IConfigServer configServer)
        {
            if (null == targetPolicy) throw new ArgumentNullException(nameof(targetPolicy));
            if (null == chainPolicies) throw new ArgumentNullException(nameof(chainPolicies));
            if (null == configServer) throw new ArgumentNullException(nameof(configServer));

            _targetPolicy = targetPolicy;
            _chainPolicies = chainPolicies;
            _configServer = configServer;
        }

        /// <summary>
        /// Returns the existing target, or the target's creation result if any chain link or the
        /// target is missing; this method stores nothing itself, so persisting a new node goes
        /// through SetTarget.
        /// </summary>
        public IACNode GetTarget(IACNode root)
        {
            if (null == root) throw new ArgumentNullException(nameof(root));

            IACNode cur = root;

            // chain of disposable nodes
            var disposableNodes = new List<IDisposable>();

            try
            {
                foreach (var chainPolicy in _chainPolicies)
                {
                    cur = chainPolicy.FindingInParentPolicy(cur);
                    if (null == cur)
                    {
                        var result = _targetPolicy.CreationPolicy();
                        return result;
                    }

                    disposableNodes.Add(cur);
                }

                var tgt = _targetPolicy.FindingInParentPolicy(cur);
                if (null == tgt)
                {
                    var result = _targetPolicy.CreationPolicy();
                    return result;
                }

                return tgt;
            }
            finally
            {
                Utils.Dispose(disposableNodes, false);
            }
        }

        public void SetTarget(IACNode node, IACNode root)
        {
            if (null == node) throw new ArgumentNullException(nameof(node));
            if (null == root) throw new ArgumentNullException(nameof(root));

            IACNode cur = root;

            string basePath = cur.Path;

            var disposableNodes = new List<IDisposable>();

            IACNode newChain = null;

            try
            {
                // Found links only move cur and basePath down the chain. At the first missing
                // link, that link is created with an absolute path under the last found node, and
                // each later link is created as a child of the one before it, so only newChain's
                // first node needs a path.
                foreach (var chainPolicy in _chainPolicies)
                {
                    if(null == newChain)
                    {
                        var neighbour = chainPolicy.FindingInParentPolicy(cur);
                        if (null == neighbour)
                        {
                            newChain = chainPolicy.CreationPolicy();
                            newChain.Path = NodeExtensions.BuildPath(basePath, newChain.Name);
                            cur = newChain;
                        }
                        else
                        {
                            cur = neighbour;
                            basePath = cur.Path;
                        }
                    }
                    else
                    {
                        var addition = chainPolicy.CreationPolicy();
                        cur.AddChild(addition);
                        cur = addition;
                    }

                    disposableNodes.Add(cur);
                }

                // If the whole chain existed, the node gets a path under the last found link and
                // overwrites whatever is stored there. Otherwise the node is added to the last
                // created link, and the new chain's first node is stored with FailIfExist.
                // Example: for chain A, B where A exists and B does not, B gets a path under A's
                // path, the node is added to B, and B is stored.
                if (null == newChain)
                {
                    node.Path = NodeExtensions.BuildPath(basePath, node.Name);
                    _configServer.Store(node, EnumStoreMode.OverwriteNotMerge);
                }
                else
                {
                    cur.AddChild(node);
                    _configServer.Store(newChain, EnumStoreMode.FailIfExist);
                }
            }
            finally
            {
                Utils.Dispose(disposableNodes, false);
            }
        }

        /// <summary>
        /// Removes target node.
        /// </summary>
        /// <param name="root">Search start node.</param>
        /// <returns>True if target node have been deleted, false otherwise.</returns>
        public bool RemoveTarget(IACNode root)
        {
            if (null == root) throw new ArgumentNullException(nameof(root));

            IACNode cur = root;

            var disposableNodes = new List<IDisposable>();

            try
            {
                var passed = new Stack<IACNode>();

                foreach (var chainPolicy in _chainPolicies)
                {
                    cur = chainPolicy.FindingInParentPolicy(cur);
                    if (null == cur) return false;

                    disposableNodes.Add(cur);
                    passed.Push(cur);
                }

                var tgt = _targetPolicy.FindingInParentPolicy(passed.Peek());
                if (null == tgt) return false;
                cur = tgt;

                // The stack enumerates from the deepest link back toward the root. A child is
                // removed from its parent; if the parent still has other children, only the
                // removed child's path is deleted. Otherwise the now-empty parent becomes the next
                // node removed from its own parent. The root is never pushed, so it is never
                // removed.
                foreach (var node in passed)
                {
                    node.RemoveChild(cur);
                    if (!NodeExtensions.IsEmpty(node))
                    {
                        // node isn't empty, node isn't subject to deletion
                        _configServer.DeleteByPath(cur.Path);
                        return true;
                    }

                    cur = node;
                }

                _configServer.DeleteByPath(cur.Path);
                return true;
            }
            finally
            {
                Utils.Dispose(disposableNodes, false);
            }
        }
    }
}
