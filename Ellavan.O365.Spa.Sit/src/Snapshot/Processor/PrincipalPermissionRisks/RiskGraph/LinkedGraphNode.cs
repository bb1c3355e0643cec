/*
 * Holds one principal and a mutable list of child nodes. LinkBasedGraph links nodes through
 * AddChild and reads Children when it walks the graph.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.RiskGraph
{
    internal class LinkedGraphNode : IPrincipalNode
    {
        private readonly Principal _principal;
        /// <summary>
        /// The list allows duplicates, and Children exposes this same collection, so code that
        /// holds a node can also add to it directly.
        /// </summary>
        private readonly ICollection<IPrincipalNode> _children;

        public LinkedGraphNode(Principal principal)
        {
            // There is no null check here; LinkBasedGraph.Add checks for null before it constructs
            // a node.
            _principal = principal;
            _children = new List<IPrincipalNode>();
        }

        public Principal Principal => _principal;
        public ICollection<IPrincipalNode> Children => _children;

        public void AddChild(IPrincipalNode principal)
        {
            Children.Add(principal);
        }
    }
}
