/*
 * Gives lazy access to the application settings node of one scope item, creating any missing
 * parent nodes along the way. The first read of Node fetches the collector settings root. It then
 * gets or creates, in order, the common settings node, the audited system node, the managed object
 * node and the scope item node, and finally the application settings child. Callers change Node
 * and then call Update, which stores the whole collector settings root back to the server. If
 * Update is called before Node has been read, nothing is stored.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers.ConfigurationLoaders
{
    using System;

    using Ellavan.AuditCore;
    using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

    public class ApplicationSettingsNodeProvider
    {
        private readonly IConfigServer configServer;

        private readonly Guid auditedSystemId;

        private readonly Guid managedObjectId;

        private readonly Guid scopeId;

        /// <summary>
        /// Both node fields stay null until Node is first read, and are then reused for the
        /// lifetime of this provider.
        /// </summary>
        private IACNode node;

        private IACNode collectorSettingsNode;

        public ApplicationSettingsNodeProvider(IConfigServer configServer, Guid auditedSystemId, Guid managedObjectId, Guid scopeId)
        {
            this.configServer = configServer;
            this.auditedSystemId = auditedSystemId;
            this.managedObjectId = managedObjectId;
            this.scopeId = scopeId;
        }

        public IACNode Node
        {
            get
            {
                if (this.node == null)
                {
                    this.collectorSettingsNode = this.configServer.RetrieveByPath(
                        ConfigServerNames.CollectorsSettingsPath);
                    var accumulatorNode = this.collectorSettingsNode.GetOrCreateChild(
                        ConfigServerNames.SettingsCommon);

                    // Guid.ToString() with no format gives the hyphenated form, so these keys
                    // contain hyphens.
                    var auditSystemNode = accumulatorNode.GetOrCreateChild(auditedSystemId.ToString());
                    // The node type is set again on every first read, even when the child already
                    // existed.
                    auditSystemNode.NodeType = ConfigServerNames.AuditSystemNodeType;

                    var managedObjectNode = auditSystemNode.GetOrCreateChild(managedObjectId.ToString());
                    managedObjectNode.NodeType = ConfigServerNames.ManagedObjectNodeType;

                    var scopeItemNode = managedObjectNode.GetOrCreateChild(scopeId.ToString());
                    scopeItemNode.NodeType = ConfigServerNames.ScopeItemNodeType;

                    this.node = scopeItemNode.GetOrCreateChild(ConfigServerNames.ApplicationSettings);
                }

                return this.node;
            }
        }

        /// <summary>
        /// Store receives the root node fetched by Node rather than the application settings node,
        /// so everything created or changed under it is written in one AddOrUpdate call.
        /// </summary>
        public void Update()
        {
            if (this.collectorSettingsNode != null)
            {
                this.configServer.Store(
                    this.collectorSettingsNode,
                    EnumStoreMode.AddOrUpdate);
            }
        }
    }
}
