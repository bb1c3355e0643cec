using System;
using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public static class ConfigurationDataModelHelper
    {
        /// <summary>
        /// Gets the specified node enabled.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="childNodeName">Name of the child node.</param>
        /// <param name="defaultValue">if set to <c>true</c> [use default value].</param>
        /// <returns></returns>
        public static bool ChildNodeEnabled(IACNode node, string childNodeName, bool defaultValue)
        {
            var eventlogNode = node.CheckChildByName(childNodeName);
            if (eventlogNode != null)
            {
                var attribute = eventlogNode.CheckAttribute(ConfigServerNames.Enabled);
                if (attribute != null)
                {
                    return attribute.GetBool();
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the node for audited area and checks the child with subsystemNodeName node enabled.
        /// </summary>
        /// <param name="containerGuid">The container GUID.</param>
        /// <param name="auditSystemGuid">The audit system GUID.</param>
        /// <param name="subsystemNodeName">Name of the subsystem node.</param>
        /// <returns>value of "Enabled" attribute</returns>
        public static bool ChildAuditedSystemNodeEnabled(Guid containerGuid, Guid auditSystemGuid, string subsystemNodeName)
        {
            // This uses the factory's shared config server instance, not one passed by the caller.
            var auditedSystemNode = EllavanAuditorNodesProvider.GetAuditedSystemNode(
                ConfigServerFactory.GetInstance(),
                containerGuid,
                auditSystemGuid);
            // A missing audited system node gives false, while a missing subsystem child under an
            // existing node gives true.
            if (auditedSystemNode == null)
            {
                return false;
            }
            return ConfigurationDataModelHelper.ChildNodeEnabled(auditedSystemNode, subsystemNodeName, true);
        }
    }
}
