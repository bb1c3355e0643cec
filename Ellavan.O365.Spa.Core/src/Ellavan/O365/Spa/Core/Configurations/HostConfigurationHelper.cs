/*
 * Product-specific entry to the common GetManagedObjectParameters, fixing the node type to the
 * online collector's scope item and supplying how nodes are wrapped and found.
 */
using System.Collections.Generic;
using static Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using HostItemKey = Ellavan.Spa.Common.Core.Configurations.HostItemKey;

namespace Ellavan.O365.Spa.Core.Configurations
{
    public class HostConfigurationHelper
    {
        public static IDictionary<HostItemKey, Ellavan.Spa.Common.Core.Configurations.ManagedObjectParameters<IManagedObjectNode>> GetManagedObjectParameters(Ellavan.Spa.Common.Core.Configurations.Nodes.IConfigurationRootNode configurationRootNode, string managedObjectId)
        {
            // Each node is wrapped as a ManagedObjectNode2 around a shallow copy; a null
            // managedObjectId passes no filter, otherwise a one-element id array.
            var result = Ellavan.Spa.Common.Core.Configurations.HostConfigurationHelper.GetManagedObjectParameters<IManagedObjectNode>(
                configurationRootNode,
                SpaOnlineCollectorNode.ScopeItems.Item.NodeType,
                node => new ManagedObjectNode2(node.ShallowCopy(), true),
                node => node.GetSpaOnlineCollectorNode(false),
                new ConfigurationHelper(),
                managedObjectId == null ? null : new[] { managedObjectId }
                );

            return result;
        }
    }
}
