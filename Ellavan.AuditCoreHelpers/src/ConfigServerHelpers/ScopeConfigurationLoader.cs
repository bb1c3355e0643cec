/*
 * Locates a scope item node and its audited system node through EllavanAuditorNodesProvider in one
 * lazy step. It exposes the item's name, node type, credentials type and audited system id. Both
 * ScopeItemNode and AuditedSystemId run the same initialisation, and the name, type and
 * credentials properties read through ScopeItemNode.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;
using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class ScopeConfigurationLoader
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid containerGuid;
        protected readonly Guid scopeItemsGuid;
        protected IACNode scopeItemNode;
        
        /// <summary>
        /// Stays Guid.Empty when no audited system node is found or its name does not parse as a
        /// guid.
        /// </summary>
        private Guid auditedSystemId;

        public ScopeConfigurationLoader(IConfigServer configServer, Guid containerGuid, Guid scopeItemsGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
            this.scopeItemsGuid = scopeItemsGuid;
        }

        private void InitScopeAndAuditedSys()
        {
            // The guard tests only the scope item node, so a null result makes the provider call
            // repeat on the next access.
            if (scopeItemNode == null)
            {
                IACNode auditedSystemNode;

                scopeItemNode = EllavanAuditorNodesProvider.GetScopeItemNode(configServer, containerGuid, scopeItemsGuid, out auditedSystemNode);
                if (auditedSystemNode != null)
                {
                    // On a parse failure TryParse sets the field to Guid.Empty.
                    Guid.TryParse(auditedSystemNode.Name, out auditedSystemId);
                }
                
            }
        }

        public IACNode ScopeItemNode
        {
            get
            {
                InitScopeAndAuditedSys();
                return scopeItemNode;
            }
        }

        public Guid AuditedSystemId
        {
            get
            {
                InitScopeAndAuditedSys();
                return auditedSystemId;
            }
        }

        /// <summary>
        /// Gets the name of the scope item.
        /// </summary>
        public string ScopeItemName
        {
            get => ScopeItemNode.GetAttributeString(ConfigServerNames.ScopeItemName);
        }

        /// <summary>
        /// Gets the type of the scope item.
        /// </summary>
        public string ScopeItemType
        {
            get => ScopeItemNode.GetNodeType();
        }

        public Guid ScopeItemId
        {
            // Returns the constructor guid without touching the config server.
            get => this.scopeItemsGuid;
        }

        public CredentialsType ScopeItemCredentialsType
        {
            // The stored integer is cast directly to CredentialsType.
            get => (CredentialsType)ScopeItemNode.GetAttributeInt32(ConfigServerNames.ScopeItemCredentialsType);
        }

    }
}
