// Written from its callers (172 ServiceHostProxy, HostConfigurationHelper, and the collector-node
// lookups in Ellavan.Spa.Core): the name of the on-premises Spa collector's node under a managed
// object's AuditedSystems, and the node type of its scope items, beside SpaCoreNodes(.Names).cs.
// As there, the name is the collector's name under MetaInformation\Collectors; the item type is its
// SharePoint Online twin's (121 SpaOnlineCollectorNode.ScopeItems.Item.NodeType).
namespace Ellavan.Spa.Core.Configurations.Interfaces.Nodes
{
    public static partial class AuditedSystems
    {
        public static partial class SpaCollectorNode
        {
            public static readonly string Name = SpaCollectorMetaInformationNode.Name;

            public static partial class ScopeItems
            {
                public static partial class Item
                {
                    public static readonly string NodeType = "Item";
                }
            }
        }
    }
}
