// Lost from the decompiled tree, written from its caller (ItemServicesConverter): the item
// attribute that the item's services are keyed by. It is the attribute the other item key
// converters read (NodeNames ... ItemId.audit_item_value), so that the item keys match.
using Ellavan.Common.Sit.Configuration.NodesReader;

namespace Ellavan.Common.Sit.OperationService.Keys.TransferObjects
{
    public static class NodeAttributeKeys
    {
        public static class Root
        {
            public static class ManagedObjects
            {
                public static class ContainerId
                {
                    public static class ItemIdAttrKeys
                    {
                        public static readonly string DisplayName = NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.audit_item_value;
                    }
                }
            }
        }
    }
}
