/*
 * Reads one scope item's name and type from its configuration node. The node is located through
 * EllavanAuditorNodesProvider by container, audited system and scope item GUIDs, and is cached
 * after the first non-null lookup, so repeated property reads share one retrieval.
 */
using System;
using System.Security;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Security;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{

    public class ScopeConfigurationLoader
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid containerGuid;
        protected readonly Guid auditedSystemGuid;
        protected readonly Guid scopeItemsGuid;
        protected IACNode scopeItemNode;

        public ScopeConfigurationLoader(IConfigServer configServer, Guid containerGuid, Guid auditedSystemGuid, Guid scopeItemsGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
            this.auditedSystemGuid = auditedSystemGuid;
            this.scopeItemsGuid = scopeItemsGuid;
        }

        public IACNode ScopeItemNode
        {
            get
            {
                if (scopeItemNode == null)
                    scopeItemNode = EllavanAuditorNodesProvider.GetScopeItemNode(this.configServer, containerGuid, auditedSystemGuid, scopeItemsGuid);
                return scopeItemNode;
            }
        }

        public string ScopeItemName
        {
            get
            {
                // Read from the cached node on each access; no null check is made on the node
                // first.
                return ScopeItemNode.GetAttributeString(ConfigServerNames.ScopeItemName);
            }
        }

        public string ScopeItemType
        {
            get
            {
                // The type is the node's own type, not an attribute value.
                return ScopeItemNode.GetNodeType();
            }
        }

        /// <summary>
        /// Returned straight from the constructor argument, with no configuration lookup.
        /// </summary>
        public Guid ScopeItemId { get { return scopeItemsGuid; } }

    }
}
