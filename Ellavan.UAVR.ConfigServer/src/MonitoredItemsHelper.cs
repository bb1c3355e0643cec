using System;
using System.Collections.Generic;
using UAVR.Common;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigurationModel.MonitoredItems;
using Ellavan.UAVR.ConfigurationModel;
using UAVR.Common.Logger;

namespace Ellavan.UAVR.ConfigServer
{
    public static class MonitoredItemsHelper
    {
        /// <summary>The name of the node through which a client asks to remove a monitored item (175 ManagedObject).</summary>
        public static readonly string ActionToken = RemoveFromListActionNode.RemoveFromListActionName;

        public static IACNode GetMonitoredItemsStatuses(string managedObjectGuid,
                                                        IEnumerable<MonitoredItemNode> monitoredItems)
        {
            var oRoot = ACNodeFactory.CreateNode(managedObjectGuid);
            var itemStatuses = new MonitoredItemsNode(oRoot);
            foreach (var item in monitoredItems)
            {
                itemStatuses.Add(item);
            }
            return oRoot;
        }

        public static void StoreStatusesToConfigurationService(IACNode root)
        {
            var configServer = ConfigServerFactory.GetInstance();
            var collectorNode =
                configServer.RetrieveByPathIfExists(
                    string.Format(@"{0}\{1}", ConfigSettingsConstants.MonitoredItemsStatusPath,
                                  ConfigSettingsConstants.CollectorGuid));
            // When the collector node is missing, the parent path and collector child are created
            // first, so the later Append|Update store has a node to write under.
            if (collectorNode == null)
            {
                var parentNode =
                    ACNodeFactory.CreateNode(ConfigSettingsConstants.MonitoredItemsStatusPath.TrimEnd(new[] {'\\'}));
                collectorNode = parentNode.AddChild(ConfigSettingsConstants.CollectorGuid);
                configServer.Store(parentNode, EnumStoreMode.Create);
            }
            using (collectorNode)
            {
                // An existing child with the same name is removed before the new one is added, so
                // each managed object keeps a single status entry.
                var existingNode = collectorNode.CheckChildByName(root.Name);
                if (existingNode != null)
                    collectorNode.RemoveChild(existingNode);
                collectorNode.AddChild(root);
                configServer.Store(collectorNode, (EnumStoreMode.Append | EnumStoreMode.Update));
            }
        }

        public static string GetPathStatusNode(string managedObjectGuid)
        {
            return string.Format(@"{0}\{1}\{2}", ConfigSettingsConstants.MonitoredItemsStatusPath,
                                 ConfigSettingsConstants.CollectorGuid, managedObjectGuid);
        }
    }
}
