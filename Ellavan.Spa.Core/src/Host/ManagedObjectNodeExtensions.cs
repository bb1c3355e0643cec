// Written from its callers (172 HostConfigurationHelper, TaskService, BackgroundTaskManager) and
// modelled on the SharePoint Online twin (120 ManagedObjectNode2.GetSpaOnlineCollectorNode): a managed
// object's on-premises Spa collector node under its AuditedSystems.
using Ellavan.AuditCore;
using SpaCollectorNode = Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public static class SpaManagedObjectNodeExtensions
    {
        /// <summary>The collector node; throws when the managed object has none.</summary>
        public static IACNode GetSpaCollectorNode(this IManagedObjectNode managedObject)
        {
            return managedObject.GetNode().GetChildByName(Interfaces.Nodes.AuditedSystems.Name, new[] { SpaCollectorNode.Name }, false);
        }

        /// <summary>The collector node, or null when the managed object has none.</summary>
        public static IACNode TryGetSpaCollectorNode(this IManagedObjectNode managedObject)
        {
            return managedObject.GetNode().FindChildByName(Interfaces.Nodes.AuditedSystems.Name, new[] { SpaCollectorNode.Name });
        }
    }
}
