using System.Collections.Generic;
using UAVR.Common.Logger;
using Ellavan.UAVR.ConfigurationModel;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigServer.Statuses;

namespace Ellavan.UAVR.ConfigServer
{
    public static class StatusHelper
    {
        public static void SetStatus(string managedObjectGuid,
                                     DataCollectionStatusDto dataCollectionStatus,
                                     IDictionary<string, string> itemsStatus)
        {
            IACNode collectorsNode = null;
            var configServer = ConfigServerFactory.GetInstance();
            // RetrieveByPath is used here, so the status root is expected to exist already.
            using (var dataCollectionStatusRootNode = configServer.RetrieveByPath(ConfigSettingsConstants.ManagedObjectsDataCollectionStatus))
            {
                var collectorNode = dataCollectionStatusRootNode.CheckChildByName(ConfigSettingsConstants.CollectorGuid);
                collectorsNode = collectorNode;
                if (collectorsNode == null)
                {
                    collectorsNode = ACNodeFactory.CreateNode(ConfigSettingsConstants.CollectorGuid);
                    dataCollectionStatusRootNode.AddChild(collectorsNode);
                }
                
                using (collectorsNode)
                {
                    var managedObjectNode = collectorsNode.CheckChildByName(managedObjectGuid);
                    if (managedObjectNode == null)
                    {
                        managedObjectNode = ACNodeFactory.CreateNode(managedObjectGuid, ConfigSettingsConstants.DataCollectionStatus);
                        collectorsNode.AddChild(managedObjectNode);
                        // A new managed-object node is first saved with Create so that the
                        // Append|Update store below can find it.
                        configServer.Store(dataCollectionStatusRootNode, EnumStoreMode.Create);
                    }

                    using (managedObjectNode)
                    {
                        var statusNode = new DataCollectionStatusNode(managedObjectNode)
                                             {
                                                 Description = dataCollectionStatus.Description,
                                                 State = dataCollectionStatus.State,
                                                 StatusDateTime = dataCollectionStatus.StatusDateTime,
                                                 LastDataCollectionTime = dataCollectionStatus.StatusDateTime
                                             };

                        var statusesNode = managedObjectNode.CheckChildByName(ConfigSettingsConstants.ItemStatuses) ??
                                           managedObjectNode.AddChild(ConfigSettingsConstants.ItemStatuses);
                        using (statusesNode)
                        {
                            // The count is taken once and index 0 is removed each time, because
                            // the indices shift after every removal.
                            uint childCount = statusesNode.ChildCount;
                            for (uint i = 0; i < childCount; i++)
                            {
                                statusesNode.RemoveChildByIndex(0);
                            }

                            foreach (var itemStatus in itemsStatus)
                            {
                                var itemName = itemStatus.Key;
                                // The list was just cleared, so each key is new, and dictionary
                                // keys are unique, so no duplicates arise.
                                var statusNodeChild = statusesNode.CheckChildByName(itemName) ?? statusesNode.AddChild(itemName);
                                using (statusNodeChild)
                                {
                                    statusNodeChild.SetAttribute(ACStatusAttributes.State, itemStatus.Value);
                                }
                            }
                        }
                        configServer.Store(managedObjectNode, EnumStoreMode.Append | EnumStoreMode.Update);
                    }
                }
            }
        }

        public static IDictionary<string, string> GetStatuses(string managedObjectGuid)
        {
            IACNode targetNode = null;
            var statuses = new Dictionary<string,string>();
            // A missing root or any missing level on the way down yields null, which the helpers
            // pass along, giving an empty dictionary.
            using (var root = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(ConfigSettingsConstants.ManagedObjectsDataCollectionStatus))
            {
                var childNode = GetChildConfigNode(root);
                var managedObjectNode = GetCollectorNode(childNode, managedObjectGuid);
                var statusesNode = GetStatusesNode(managedObjectNode);
                targetNode = statusesNode;
                // Disposing a null node in using is allowed, so a missing statuses node needs no
                // special case.
                using (targetNode)
                {
                    uint childCount = (targetNode == null) ? 0 : targetNode.ChildCount;
                    for (uint i = 0; i < childCount; i++)
                        using (var childNodeChanged = targetNode.GetChildByIndex(i))
                        {
                            // Add throws if two children have the same name.
                            statuses.Add(childNodeChanged.GetName(), childNodeChanged.GetAttributeString(ACStatusAttributes.State));
                        }
                }
            }
            return statuses;
        }

        static IACNode GetChildConfigNode(IACNode node)
        {
            return (node == null) ? null : node.CheckChildByName(ConfigSettingsConstants.CollectorGuid);
        }

        static IACNode GetCollectorNode(IACNode node, string name)
        {
            return (node == null) ? null: node.CheckChildByName(name);
        }

        static IACNode GetStatusesNode(IACNode node)
        {
            return (node == null) ? null : node.CheckChildByName(ConfigSettingsConstants.ItemStatuses);
        }
    }
}
