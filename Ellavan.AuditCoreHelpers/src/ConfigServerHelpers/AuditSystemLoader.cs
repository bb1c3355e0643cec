/*
 * Reads an audited system's settings by combining its configuration node with the node of its
 * container. Both nodes are fetched lazily on first use and cached in the instance. Each setting
 * property reads attributes on every access and applies its own precedence between the system
 * value, the container value and a default.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class AuditSystemLoader
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid auditedSystemGuid;
        protected readonly Guid containerGuid;
        /// <summary>
        /// Both node fields stay null until the matching property first runs.
        /// </summary>
        protected IACNode auditSystemNode;
        protected IACNode containerNode;

        public AuditSystemLoader(IConfigServer configServer, Guid auditedSystemGuid, Guid containerGuid)
        {
            this.configServer = configServer;
            this.auditedSystemGuid = auditedSystemGuid;
            this.containerGuid = containerGuid;
        }

        #region Conf. nodes
        public IACNode AuditedSystemNode
        {
            get
            {
                // A null result is not cached, so the next access asks the provider again.
                if (auditSystemNode == null)
                {
                    auditSystemNode = EllavanAuditorNodesProvider.GetAuditedSystemNode(configServer, containerGuid, auditedSystemGuid);
                }
                return auditSystemNode;
            }
        }

        public IACNode ContainerNode
        {
            get
            {
                if (containerNode == null)
                {
                    containerNode = EllavanAuditorNodesProvider.GetContainerNode(configServer, containerGuid);
                }
                return containerNode;
            }
        }
        #endregion

        #region Settings

        public bool Enabled
        {
            get
            {
                IACNodeAttribute auditSystemEnabled = AuditedSystemNode.CheckAttribute(ConfigServerNames.Enabled);
                IACNodeAttribute containerEnabled = ContainerNode.CheckAttribute(ConfigServerNames.ContainerEnabled);
                // When both attributes exist, both must be true: system true with container false
                // gives false. A lone system attribute decides alone.
                if (auditSystemEnabled != null)
                {
                    return containerEnabled != null ? auditSystemEnabled.GetBool() && containerEnabled.GetBool() : auditSystemEnabled.GetBool();
                }

                // Without a system attribute, the container attribute decides, and a missing
                // container attribute means disabled.
                return containerEnabled != null && containerEnabled.GetBool() ? true : false;
            }
        }

        public bool AutoAudit
        {
            get
            {
                IACNodeAttribute auditSystemAuto = AuditedSystemNode.CheckAttribute(ConfigServerNames.AutoAudit);
                IACNodeAttribute containerAuto = ContainerNode.CheckAttribute(ConfigServerNames.AutoAudit);
                // Unlike Enabled, a present system attribute overrides the container entirely:
                // system false with container true gives false.
                if (auditSystemAuto != null)
                {
                    return auditSystemAuto.GetBool();
                }

                return containerAuto != null && containerAuto.GetBool() ? true: false;
            }
        }

        public bool Agents
        {
            get
            {
                // Looks in the system node's child of this name first, then in the container's
                // child of the same name, and returns true when neither gives a value.
                return GetBoolValueFromServiceAndContainerNode(ConfigServerNames.AgentsNode, true);
            }
        }

        public bool Membership
        {
            get
            {
                // Membership and Logon consult only the audited system's child node, never the
                // container, and default to true.
                return GetBoolValueFromNodeOrDefault(ConfigServerNames.MembershipNode, true);
            }
        }

        public bool Logon
        {
            get
            {
                return GetBoolValueFromNodeOrDefault(ConfigServerNames.LogonNode, true);
            }
        }

        public bool ScomIntegration
        {
            get
            {
                // The attribute is read directly on the audited system node, with false passed as
                // the default.
                return AuditedSystemNode.GetAttributeBool(ConfigServerNames.ScomIntegration, false);
            }
        }
        #endregion

        #region Most industrious methods
        bool GetBoolValueFromServiceAndContainerNode(string nodeName, bool defaultValue)
        {
            string serviceNodeName = nodeName;
            string containerNodeName = nodeName;

            // The overload below takes separate names for the two nodes; here the same name is
            // used for both.
            return GetBoolValueFromServiceAndContainerNode(serviceNodeName, containerNodeName, defaultValue);
        }

        /// <summary>
        /// Gets the bool value from service and container node.
        /// </summary>
        /// <param name="serviceNodeName">Name of the product conf. node containing Enabled attribute. To determine if a particular monitored module is running on the managed object.</param>
        /// <param name="containerNodeName">Name of the container conf. node containing Enabled attribute. To determine if a particular monitored module is running on the managed object within the specific container.</param>
        /// <param name="defaultValue">The default value if the Enabled attribute is not found or the service-specific node is missing.</param>
        /// <returns>
        /// Effective value.
        /// </returns>
        bool GetBoolValueFromServiceAndContainerNode(string serviceNodeName, string containerNodeName, bool defaultValue)
        {
            // A system child without an Enabled attribute falls through to the container. For
            // example, a system Agents node lacking Enabled, together with a container Agents node
            // whose Enabled is false, gives false.
            var serviceNodeNode = AuditedSystemNode.CheckChildByName(serviceNodeName);
            if (serviceNodeNode != null)
            {
                var agentsNode = serviceNodeNode.CheckAttribute(ConfigServerNames.Enabled);
                if (agentsNode != null)
                {
                    return agentsNode.GetBool();
                }
            }

            var containerNode = ContainerNode.CheckChildByName(containerNodeName);
            if (containerNode != null)
            {
                // Once the container child exists, its Enabled attribute or the default is final.
                return containerNode.GetAttributeBool(ConfigServerNames.Enabled, defaultValue);
            }

            return defaultValue;
        }

        bool GetBoolValueFromNodeOrDefault(string nodeName, bool defaultValue)
        {
            var productNode = AuditedSystemNode.CheckChildByName(nodeName);

            if (productNode != null)
            {
                return productNode.GetAttributeBool(ConfigServerNames.Enabled, defaultValue);
            }
            return defaultValue;
        }

        bool GetBoolValueFromTypeConfOrContainer(string nodeName)
        {
            var tempAttribute = AuditedSystemNode.CheckAttribute(nodeName);
            return tempAttribute != null ? tempAttribute.GetBool() : false;
        }
        #endregion
    }
}
