/*
 * Reads host scope data from a configuration node tree. GetManagedObjectParameters delegates to
 * the common helper with settings for the SPA collector item node type. GetItems walks one managed
 * object's collector item nodes and turns each into a HostItemKey.
 */
using System.Collections.Generic;

using Ellavan.AuditCore;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using static Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;

using CollectorItemNode2 = Ellavan.Spa.Common.Core.Configurations.Nodes.CollectorItemNode2;
using CollectorNode2 = Ellavan.Spa.Common.Core.Configurations.Nodes.CollectorNode2;
using ConfigurationHelper = Ellavan.Spa.Common.Core.Configurations.ConfigurationHelper;
using IManagedObjectNode = Ellavan.Spa.Common.Core.Configurations.Nodes.IManagedObjectNode;
using ManagedObjectNode2 = Ellavan.Spa.Common.Core.Configurations.Nodes.ManagedObjectNode2;

namespace Ellavan.Spa.Services.SpaServiceHost.Configurations
{
    public static class HostConfigurationHelper
    {
        /// <summary>
        /// The helper receives the item node type, a factory wrapping a shallow copy of each node
        /// in ManagedObjectNode2, a selector calling TryGetSpaCollectorNode, a new
        /// ConfigurationHelper and null as its last argument.
        /// </summary>
        public static IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> GetManagedObjectParameters(IConfigurationRootNode rootNode)
        {
            return
                Ellavan.Spa.Common.Core.Configurations.HostConfigurationHelper.GetManagedObjectParameters<IManagedObjectNode>(
                    rootNode,
                    SpaCollectorNode.ScopeItems.Item.NodeType,
                    node => new ManagedObjectNode2(node.ShallowCopy(), true),
                    managedObject => managedObject.TryGetSpaCollectorNode(),
                    new ConfigurationHelper(),
                    null);
        }

        /// <summary>
        /// The result is a set, so adding a key already present leaves it unchanged. It holds one
        /// entry per distinct key as HostItemKey's equality defines it.
        /// </summary>
        public static HashSet<HostItemKey> GetItems(IManagedObjectNode managedObject)
        {
            HashSet<HostItemKey> result = new HashSet<HostItemKey>();
            // The using block disposes the collector wrapper once all items are read, including
            // when an exception escapes.
            using (CollectorNode2 collectorNode2 = new CollectorNode2(managedObject.GetSpaCollectorNode(), true))
            {
                ICollection<IACNode> itemNodes =
                    NodeUtils.GetItemNodesByType(collectorNode2, SpaCollectorNode.ScopeItems.Item.NodeType);
                // The finally clause disposes the item node collection even if building or adding
                // a key throws partway through the loop.
                try
                {
                    foreach (IACNode acNode in itemNodes)
                    {
                        using (CollectorItemNode2 itemNode = new CollectorItemNode2(acNode, false))
                        {
                            // ContainerId comes from the managed object, so every key from one
                            // call shares the same ContainerId and differs only in ItemValue and
                            // ItemId.
                            HostItemKey itemKey = new HostItemKey
                                                  {
                                                      ContainerId = managedObject.ManagedObjectName,
                                                      ItemValue = itemNode.ItemValue, ItemId = itemNode.ItemId
                                                  };

                            result.Add(itemKey);
                        }
                    }
                }
                finally
                {
                    Utils.Dispose(itemNodes, false);
                }
            }
              
            return result;
        }
    }
}
