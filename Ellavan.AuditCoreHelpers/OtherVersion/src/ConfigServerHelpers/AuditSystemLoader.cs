using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    /// <summary>
    /// Loads the entities for audit system from configserver database.
    /// </summary>
    public class AuditSystemLoader
    {
        #region Constructors

        public AuditSystemLoader(IConfigServer configServer, System.Guid auditedSystemGuid,
                                 System.Guid containerGuid)
        {
            this.configServer = configServer;
            this.auditedSystemGuid = auditedSystemGuid;
            this.containerGuid = containerGuid;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the node of audited system.
        /// </summary>
        public IACNode AuditedSystemNode
        {
            get
            {
                if (auditSystemNode == null)
                {
                    auditSystemNode = EllavanAuditorNodesProvider.GetAuditedSystemNode(
                        configServer,
                        containerGuid,
                        auditedSystemGuid
                        );
                }
                return auditSystemNode;
            }
        }

        /// <summary>
        /// Gets the node of audited system container
        /// </summary>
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

        /// <summary>
        /// Gets a value indicating whether the audited system is enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled
        {
            get
            {
                // Combined result: if both attributes exist, both must be true. If only one
                // exists, that one decides. If neither exists, the result is false.
                var systemAttribute = AuditedSystemNode.CheckAttribute(ConfigServerNames.Enabled);
                var containerAttribute = ContainerNode.CheckAttribute(ConfigServerNames.ContainerEnabled);

                if (systemAttribute != null && containerAttribute != null)
                {
                    return systemAttribute.GetBool() && containerAttribute.GetBool();
                }
                
                if (systemAttribute != null)
                {
                    return systemAttribute.GetBool();
                }

                return (containerAttribute != null && containerAttribute.GetBool());
            }
        }

        /// <summary>
        /// Gets a value indicating whether to enable automatic data collection.
        /// </summary>
        /// <value><c>true</c> if enable automatic data collection; otherwise, <c>false</c>.</value>
        public bool AutoAudit
        {
            get
            {
                // The audited system value, when present, overrides the container value entirely
                // (no AND). With neither present, the result is false.
                var systemAttribute = AuditedSystemNode.CheckAttribute(ConfigServerNames.AutoAudit);
                var containerAttribute = ContainerNode.CheckAttribute(ConfigServerNames.AutoAudit);

                if (systemAttribute != null)
                {
                    return systemAttribute.GetBool();
                }

                return (containerAttribute != null && containerAttribute.GetBool());
            }
        }

        /// <summary>
        /// Gets the agent settings.
        /// </summary>
        /// <value><c>true</c> if agent settings; otherwise, <c>false</c>.</value>
        /// <remarks>
        /// If the audited system have the own <see cref="ConfigServerNames.AgentsNode"/>
        /// then <see cref="ConfigServerNames.AgentsNode"/> will be used as parent
        /// Else the container's <see cref="ConfigServerNames.AgentsNode"/> will be used as parent.
        /// </remarks>
        public bool Agents
        {
            // Looks at the audited system's child first, then the container's child of the same
            // name, then defaults to true.
            get { return IsEnabled(ConfigServerNames.AgentsNode, true); }
        }

        /// <summary>
        /// Gets the membership settings.
        /// </summary>
        /// <value><c>true</c> if membership settings; otherwise, <c>false</c>.</value>
        /// <remarks>
        /// If the audited system have the own <see cref="ConfigServerNames.MembershipNode"/>
        /// then <see cref="ConfigServerNames.MembershipNode"/> will be used as parent
        /// Else <c>true</c> is returned.
        /// </remarks>
        public bool Membership
        {
            // Only the audited system's child is consulted; the container is never checked.
            // Missing child or attribute gives true.
            get { return IsParentEnabled(ConfigServerNames.MembershipNode, true); }
        }

        /// <summary>
        /// Gets the activity tracking.
        /// </summary>
        /// <value><c>true</c> if activity tracking; otherwise, <c>false</c>.</value>
        public bool Logon
        {
            get { return IsParentEnabled(ConfigServerNames.LogonNode, true); }
        }

        public bool ScomIntegration
        {
            // False when the attribute is absent.
            get { return AuditedSystemNode.GetAttributeBool(ConfigServerNames.ScomIntegration, false); }
        }

        #endregion

        #region Private Methods

        private bool IsEnabled(string nodeName, bool defaultValue)
        {
            return IsEnabled(nodeName, nodeName, defaultValue);
        }

        private bool IsEnabled(string nodeName, string containerNodeName, bool defaultValue)
        {
            IACNode childNode = AuditedSystemNode.CheckChildByName(nodeName);
                       
            // A system child without an Enabled attribute does not decide; the lookup falls
            // through to the container.
            if (childNode != null)
            {
                var childAttribute = childNode.CheckAttribute(ConfigServerNames.Enabled);
                
                if (childAttribute != null)
                    return childAttribute.GetBool();
            }
            childNode = ContainerNode.CheckChildByName(containerNodeName);
            
            // Here a container child without the attribute gives defaultValue, the same as having
            // no child.
            if (childNode != null)
                return childNode.GetAttributeBool(ConfigServerNames.Enabled, defaultValue);
            
            return defaultValue;
        }

        private bool IsParentEnabled(string nodeName, bool defaultValue)
        {
            IACNode childNode = AuditedSystemNode.CheckChildByName(nodeName);

            // A missing Enabled attribute on an existing child gives defaultValue.
            if (childNode != null)
                return childNode.GetAttributeBool(ConfigServerNames.Enabled, defaultValue);
            
            return defaultValue;
        }

        private bool IsAuditedSystemEnabled(string attributeName)
        {
            var attribute = AuditedSystemNode.CheckAttribute(attributeName);
            if (attribute != null)
            {
                return attribute.GetBool();
            }
            return false;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Gets the instance of <see cref="IConfigServer" />.
        /// </summary>
        /// <value>The instance of <see cref="IConfigServer" />.</value>
        protected readonly IConfigServer configServer;

        protected readonly System.Guid auditedSystemGuid;
        protected readonly System.Guid containerGuid;

        protected IACNode auditSystemNode;
        protected IACNode containerNode;

        #endregion
    }
}
