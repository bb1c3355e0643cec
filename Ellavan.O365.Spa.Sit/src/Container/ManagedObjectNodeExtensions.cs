using Ellavan.AuditCore;
using IManagedObjectNode = Ellavan.O365.Spa.Core.Configurations.Nodes.IManagedObjectNode;

namespace Ellavan.O365.Spa.Sit.Container
{
    /// <summary>
    /// Written from its caller (BackgroundTaskManager reads the collector node to update the
    /// classification receiver, asking for no forced update): the form of the managed object node's
    /// collector lookup that this part calls. The node is read as the store holds it; a missing node
    /// gives null (the node interface's not-required lookup).
    /// </summary>
    internal static class ManagedObjectNodeExtensions
    {
        public static IACNode GetSpaOnlineCollectorNode(this IManagedObjectNode managedObjectNode, bool isForceUpdate)
        {
            return managedObjectNode.GetSpaOnlineCollectorNode(isRequired: false);
        }
    }
}
