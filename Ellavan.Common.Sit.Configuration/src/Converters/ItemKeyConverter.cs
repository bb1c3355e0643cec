/*
 * Lists the item keys of a container node. It takes the container key from the container's GUID
 * name, gets the item nodes from the injected delegate, and builds each key from the item's GUID
 * name, its audit_item_value attribute and the container key. The same key construction appears in
 * ContainerServicesConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.AuditCore;
using Ellavan.Common.Sit.Configuration.NodesReader;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class ItemKeyConverter : IConverter<IACNode, ICollection<ItemKey>>
    {
        private readonly Func<IACNode, ICollection<IACNode>> _getItemNodesFromContainerNode;

        public ItemKeyConverter(Func<IACNode, ICollection<IACNode>> getItemNodesFromContainerNode)
        {
            _getItemNodesFromContainerNode = Throw.IfNullElseReturn(getItemNodesFromContainerNode);
        }

        public ICollection<ItemKey> Convert(IACNode containerNode)
        {
            // The Guid constructor throws FormatException if the container node name is not a
            // GUID. The same happens with item names below.
            var containerKey = new ContainerKey(new Guid(containerNode.Name));

            // ToList runs the projection at once and returns a new list, so any FormatException is
            // thrown inside Convert.
            var result = _getItemNodesFromContainerNode(containerNode)
                .Select(
                    item => new ItemKey(
                        new Guid(item.Name),
                        item.GetAttributeString(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.audit_item_value, item.Name),
                        containerKey))
                .ToList();
            return result;
        }
    }
}
