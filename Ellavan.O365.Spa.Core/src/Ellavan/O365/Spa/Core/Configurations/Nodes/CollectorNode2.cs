/*
 * Adds typed lookups for named child sections on top of the common collector node, and provides
 * the item-node search the base class calls. View-scope lookup walks from the AuditConfiguration
 * child to its View child. It either only finds that child or asks GetChildByName to create it,
 * depending on the flag. The other sections are single direct children found by name through
 * CheckChildByName.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;
using static Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

namespace Ellavan.O365.Spa.Core.Configurations.Nodes
{
    public sealed class CollectorNode2 : Ellavan.Spa.Common.Core.Configurations.Nodes.CollectorNode2, ICollectorNode
    {
        public CollectorNode2(IACNode source, bool ownsNode)
            : base(source, ownsNode)
        {
        }

        /// <summary>
        /// When the flag is false, only a lookup is made. When it is true, GetChildByName is passed
        /// true as well, so creation of the path is left to it.
        /// </summary>
        public IACNode GetViewScopeNode(bool createIfNotExists = false)
        {
            if (!createIfNotExists)
            {
                return NodeExtensions.FindChildByName(Source, SpaOnlineCollectorNode.AuditConfiguration.Name, GetViewScopeChildNames());
            }
            return NodeExtensions.GetChildByName(Source, SpaOnlineCollectorNode.AuditConfiguration.Name, GetViewScopeChildNames(), true);
        }

        public IACNode GetDataClassificationNode()
        {
            return Source.CheckChildByName(SpaOnlineCollectorNode.DataClassificationConfiguration.Name);
        }

        public IACNode GetRequestConfigurationNode()
        {
            return Source.CheckChildByName(SpaOnlineCollectorNode.RequestConfiguration.Name);
        }

        public IACNode GetAppPropertiesNode()
        {
            return Source.CheckChildByName(SpaOnlineCollectorNode.SPOAppProperties.Name);
        }

        /// <summary>
        /// Item nodes are matched under this node by the given value and the item node type from
        /// SpaOnlineCollectorNode.ScopeItems.
        /// </summary>
        protected override ICollection<IACNode> GetItemNodesCore(string itemValue)
        {
            return NodeUtils.GetItemNodes(this, itemValue, SpaOnlineCollectorNode.ScopeItems.Item.NodeType);
        }

        /// <summary>
        /// Adds nothing to base disposal; the ownsNode flag given to the base constructor is
        /// handled there.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Gives the one child name walked beneath AuditConfiguration, so the View node is the one
        /// returned.
        /// </summary>
        private static IEnumerable<string> GetViewScopeChildNames()
        {
            yield return SpaOnlineCollectorNode.AuditConfiguration.View.Name;
        }
    }
}
