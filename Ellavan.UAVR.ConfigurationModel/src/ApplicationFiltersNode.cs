/*
 * Wraps a configuration node whose children are application filter entries and exposes them as a
 * typed collection. Add copies an entry in through the entry's GetNode, Clear removes the
 * children, and enumeration builds a new ApplicationFilterItemNode around each child node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
    public class ApplicationFiltersNode : IEnumerable<ApplicationFilterItemNode>, IACNodeCompatible, IDisposable
    {
        private readonly IACNode filtersNode;

        public ApplicationFiltersNode(IACNode node)
        {
            filtersNode = node;
        }

        public void Add(ApplicationFilterItemNode enty)
        {
            // The node from GetNode is disposed as soon as AddChild returns; the entry passed in
            // keeps its own node.
            using (var node = enty.GetNode())
            {
                filtersNode.AddChild(node);
            }
        }

        public void Clear()
        {
            // Removes from the highest index down so the indices still to be removed never shift;
            // with three children it removes 2, then 1, then 0.
            for (var count = filtersNode.GetChildCount(); count > 0; count--)
            {
                filtersNode.RemoveChildByIndex(count - 1);
            }
        }

        public IEnumerator<ApplicationFilterItemNode> GetEnumerator()
        {
            return new NodeEnumerator<ApplicationFilterItemNode>(filtersNode.ChildrenDict.Values.GetEnumerator(),
                new CreationPolicy<ApplicationFilterItemNode>(node => new ApplicationFilterItemNode(node)));
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IACNode GetNode()
        {
            return filtersNode.CloneNode(true);
        }

        public void Dispose()
        {
            if (filtersNode != null)
            {
                filtersNode.Dispose();
            }
        }
    }
}
