using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using System;

namespace Ellavan.AuditCoreHelpers
{
    /// <summary>
    /// Provides methods to get collectors node or create it if does not exist
    /// </summary>
    public class CollectorsNodeProvider
    {
        IConfigServer configServer;
        Guid auditedSystemId;
        Guid managedObjectId;
        IACNode node;

        public CollectorsNodeProvider(IConfigServer configServer, Guid auditedSystemId, Guid managedObjectId)
        {
            this.configServer = configServer;
            this.auditedSystemId = auditedSystemId;
            this.managedObjectId = managedObjectId;
        }

        /// <summary>On the process's configuration server (026's InitializationManager).</summary>
        public CollectorsNodeProvider(Guid auditedSystemId, Guid managedObjectId)
            : this(ConfigServerFactory.GetInstance(), auditedSystemId, managedObjectId)
        {
        }

        /// <summary>
        /// Nothing is cached here, so each access queries the config server again.
        /// </summary>
        public IACNode RootCollectorsNode
        {
            get
            {
                var result = configServer.RetrieveByPath(ConfigServerNames.CollectorsSettingsPath);
                return result;
            }
        }

        /// <summary>
        /// Gets the node for given collector type.
        /// </summary>
        /// <value>
        /// The node.
        /// </value>
        public IACNode Node
        {
            get
            {
                // The node is resolved once and then cached. Later changes on the server are not
                // picked up by this instance.
                if (node == null)
                {
                    // The path is root, then the audited system id, then the managed object id.
                    // Missing levels are created on the server, so reading this property can write
                    // to it.
                    var auditedSystemNode = ConfigServerNodeHelper.GetOrCreateChild(RootCollectorsNode, auditedSystemId.ToString());
                    node = ConfigServerNodeHelper.GetOrCreateChild(auditedSystemNode, managedObjectId.ToString());
                }

                return node;
            }
        }

        /// <summary>
        /// Gets whether signing and sealing is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if signing and sealing is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool SigningAndSealing
        {
            get {
                var attribute = RootCollectorsNode.CheckAttribute(ConfigServerNames.SigningAndSealing);
                // A missing attribute counts as false.
                return attribute != null ? attribute.GetBool() : false;
            }
        }
    }
}
