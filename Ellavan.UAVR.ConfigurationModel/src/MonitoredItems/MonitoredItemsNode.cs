using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigurationModel;

namespace Ellavan.UAVR.ConfigurationModel.MonitoredItems
{
    /// <summary>
    /// List of monitored items; each child node is one item, read through MonitoredItemNode
    /// wrappers.
    /// </summary>
    public class MonitoredItemsNode : IEnumerable<MonitoredItemNode>, IACNodeCompatible
    {
        private readonly IACNode _acNode;

        /// <summary>
        /// Create an instance of Monitored items node object from converted
        /// node provided by user
        /// </summary>
        /// <param name="node">converted node</param>
        public MonitoredItemsNode(IACNode node)
        {
            _acNode = node;
            if (!_acNode.NodeType.Equals(TemplateConstants.NodeType_MonitoredItems))
            {
                _acNode.NodeType = TemplateConstants.NodeType_MonitoredItems;
            }
        }

        /// <summary>
        /// Adds a monitored item to the list.
        /// </summary>
        /// <param name="enty">MonitoredItem to add</param>
        public void Add(MonitoredItemNode enty)
        {
            // GetNode gives a deep copy, so the added child is independent of the item passed in
            // and the copy handle is released after adding.
            using (var child = enty.GetNode())
            {
                _acNode.AddChild(child);
            }
        }
        /// <summary>
        /// Removes all monitored items.
        /// </summary>
        public void Clear()
        {
            // Removes from the last index down so the remaining indices stay valid while children
            // are removed; an empty list does nothing.
            for (var count = _acNode.GetChildCount(); count > 0; count--)
            {
                _acNode.RemoveChildByIndex(count - 1);
            }
        }
        /// <summary>
        /// Returns a generic enumerator that iterates through the MonitoredItemNode
        /// </summary>
        /// <returns>enumerator</returns>
        public IEnumerator<MonitoredItemNode> GetEnumerator()
        {
            // Each enumerated item is a new MonitoredItemNode built over the child, so the item's
            // constructor also fills in missing attributes on that child.
            return new NodeEnumerator<MonitoredItemNode>(_acNode.ChildrenDict.Values.GetEnumerator(), new CreationPolicy<MonitoredItemNode>(node => new MonitoredItemNode(node)));
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Get copy of node data.
        /// </summary>
        /// <returns></returns>
        public IACNode GetNode()
        {
            return _acNode.CloneNode(true);
        }

        public void Dispose()
        {
            if (_acNode != null)
            {
                _acNode.Dispose();
            }
        }
    }
}
