using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    /// <summary>
    /// Utility methods to work with ACNodes.
    /// </summary>
    public static class NodeUtils
    {
        /// <summary>
        /// Finds all child nodes of the given node having the specified value and type.
        /// </summary>
        /// <param name="node">Parent to search in.</param>
        /// <param name="value">Value of a child to find.</param>
        /// <param name="type">Type of a child to find.</param>
        /// <returns>Collection of items.</returns>
        public static ICollection<IACNode> GetItemNodes(ICollectorNode node, string value, string type)
        {
            // An item matches only when both its value and its node type match.
            return GetItemNodes(node, (n) => IsItemValueEdual(n, value) && IsNodeTypeEqual(n, type));
        }

        /// <summary>
        /// Finds all children nodes of the given node having the specified type.
        /// </summary>
        /// <param name="node">Parent to search in.</param>
        /// <param name="type">Type of children to find.</param>
        /// <returns>Collection of items.</returns>
        public static ICollection<IACNode> GetItemNodesByType(ICollectorNode node, string type)
        {
            return GetItemNodes(node, (n) => IsNodeTypeEqual(n, type));
        }

        /// <summary>
        /// Finds all child nodes of the given node having the specified value.
        /// </summary>
        /// <param name="node">Parent to search in.</param>
        /// <param name="value">Value of a child to find.</param>
        /// <returns>Collection of items.</returns>
        public static ICollection<IACNode> GetItemNodesByName(ICollectorNode node, string value)
        {
            return GetItemNodes(node, (n) => IsItemValueEdual(n, value));
        }

        /// <summary>
        /// Finds all child nodes of the given node matching the specified predicate.
        /// </summary>
        /// <param name="node">Parent to search in.</param>
        /// <param name="predicate">Predicate method to include concret child node into result.</param>
        /// <returns>Collection of items.</returns>
        public static ICollection<IACNode> GetItemNodes(ICollectorNode node, Func<IACNode, bool> predicate)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (predicate== null)
            {
                throw new ArgumentNullException("predicate");
            }

            // The collection returned by the node is disposed in the finally block below, so only
            // copies of the matching items leave this method.
            ICollection<IACNode> childNodes = node.GetItemNodes();

            List<IACNode> result = new List<IACNode>();

            // A node with no item collection yields an empty list, never null.
            if (childNodes == null)
            {
                return result;
            }

            try
            {
                // Each match is shallow-copied so the result stays usable after the source
                // collection is disposed.
                result.Assign(childNodes.Where(predicate).Select(s => s.ShallowCopy()));
            }
            catch
            {
                // On failure the partly filled result is disposed before rethrowing, so the caller
                // never receives it.
                result.Dispose();
                throw;
            }
            finally
            {
                childNodes.Dispose();
            }

            return result;
        }

        static private bool IsNodeTypeEqual(IACNode node, string type)
        {
            // Node types compare ordinal and case-sensitive, unlike item values.
            return node.NodeType == type;
        }

        static private bool IsItemValueEdual(IACNode node, string value)
        {
            string itemValue = node.GetAttributeString(Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Item.Value);
            // Values compare ordinal and case-insensitive, and two null values count as equal.
            return String.Equals(itemValue, value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
