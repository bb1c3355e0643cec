/*
 * Decides whether a named child of a configuration node is switched on by reading that child's
 * Enabled attribute. It also applies this check to a child of one audited system, found through
 * the shared config server instance.
 */
using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public static class ConfigurationDataModelHelper
    {
        #region CheckBusinessRules

        public static bool ChildNodeEnabled(IACNode node, string childNodeName, bool defaultValue)
        {
            var childNode = node.CheckChildByName(childNodeName);

            if (childNode != null)
            {
                var childNodeAttribute = childNode.CheckAttribute(ConfigServerNames.Enabled);

                if (childNodeAttribute != null)
                {
                    return childNodeAttribute.GetBool();
                }
            }

            // Reached both when the child node is missing and when the child has no Enabled
            // attribute.
            return defaultValue;
        }

        public static bool ChildAuditedSystemNodeEnabled(
            System.Guid containerGuid, System.Guid auditSystemGuid, string subsystemNodeName)
        {
            var auditedSystemNode = EllavanAuditorNodesProvider.GetAuditedSystemNode(
                ConfigServerFactory.GetInstance(), containerGuid, auditSystemGuid);

            if (auditedSystemNode == null)
            {
                // A missing audited system counts as disabled. A system that exists but lacks the
                // child or its attribute counts as enabled, through the true default below.
                return false;
            }

            return ChildNodeEnabled(auditedSystemNode, subsystemNodeName, true);
        }

        #endregion
    }
}
