/*
 * Reads and writes the data-collection status of one managed object under one audit system. The
 * status lives in the configuration tree under the statuses root, then the audit-system node, then
 * the managed-object node. Each public call looks the node up again through the config server and
 * wraps it in a CollectorStatusNode2 that owns and disposes it. Writes first create any missing
 * audit-system and managed-object nodes, then send the wrapper's node back to the server in update
 * mode.
 */
using System;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public sealed class CollectorStatusNode : ICollectorStatusNode
    {
        private readonly IConfigServer _server;

        private readonly string _managedObject;
        private readonly string _auditSystem;
        /// <summary>
        /// Full path to the managed-object node: DataCollectionsStatusesPath, then _auditSystem,
        /// then _managedObject, each joined by NodeExtensions.BuildPath.
        /// </summary>
        private readonly string _path;

        public CollectorStatusNode(IConfigServer server, string managedObject, string auditSystem)
        {
            if (server == null)
                throw new ArgumentNullException(nameof(server));

            _server = server;

            _managedObject = managedObject;
            _auditSystem = auditSystem;

            _path = NodeExtensions.BuildPath(GetCollectionStatusesPath(), managedObject);
        }

        private static readonly string DataCollectionsStatusesPath = NodeExtensions.BuildPath(
            Interfaces.Nodes.StatusesRoot.Name,
            Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.Name
        );

        /// <summary>
        /// Passes false, so a missing node yields null rather than being created; the wrapper and
        /// its node are disposed before the status is returned.
        /// </summary>
        public CollectorStatus TryGetStatus()
        {
            CollectorStatus result;
            using (var node = TryGetCollectorStatusNode(false))
            {
                result = node?.TryGetStatus();
            }
            return result;
        }

        /// <summary>
        /// Passing true creates the audit-system and managed-object nodes when absent before the
        /// status is applied; the change reaches the server only through Store.
        /// </summary>
        public void SetStatus(CollectorStatus state)
        {
            using (var node = TryGetCollectorStatusNode(true))
            {
                node.SetStatus(state);

                Store(node);
            }
        }

        public void SetDefaultDataCollectionStatus(DefaultDataCollectionCollectorStatus state)
        {
            using (var node = TryGetCollectorStatusNode(true))
            {
                node.SetDefaultDataCollectionStatus(state);

                Store(node);
            }
        }

        /// <summary>
        /// Returns the node as retrieved, unwrapped, or null when it does not exist; nothing is
        /// created.
        /// </summary>
        public IACNode TryGetNode()
        {
            return TryGetAcNode(false);
        }

        /// <summary>
        /// No node is held between calls, since each operation retrieves and disposes its own, so
        /// there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        private CollectorStatusNode2 TryGetCollectorStatusNode(bool createNewNode)
        {
            var node = TryGetAcNode(createNewNode);
            if (node == null)
                return null;

            return new CollectorStatusNode2(node, true);
        }

        private IACNode TryGetAcNode(bool createNewNode)
        {
            var node = _server.RetrieveByPathIfExists(_path);
            return node ?? (createNewNode ? CreateNewAcNode() : null);
        }

        /// <summary>
        /// Adds the managed-object child under the audit-system node, creating that node too if
        /// needed, and stamps it with the status node type; the parent is disposed, the returned
        /// child is not.
        /// </summary>
        private IACNode CreateNewAcNode()
        {
            using (var reportingSettings = TryGetSettingsNode(true))
            {
                var node = reportingSettings.AddChild(_managedObject);

                node.NodeType = Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.NodeType;
                return node;
            }
        }

        private IACNode TryGetSettingsNode(bool createNewNode)
        {
            var path = GetCollectionStatusesPath();

            var settings = _server.RetrieveByPathIfExists(path);

            return settings ?? (createNewNode ? CreateSettingsNode() : null);
        }

        private string GetCollectionStatusesPath()
        {
            return NodeExtensions.BuildPath(
                DataCollectionsStatusesPath,
                _auditSystem
            );
        }

        private IACNode CreateSettingsNode()
        {
            // The data-collection-statuses node is fetched with RetrieveByPath, not the IfExists
            // variant, and is disposed once the audit-system child has been added.
            using (var node = GetParentNode())
            {
                var settings = node.AddChild(_auditSystem);
                return settings;
            }
        }

        private IACNode GetParentNode()
        {
            return _server.RetrieveByPath(DataCollectionsStatusesPath);
        }

        /// <summary>
        /// Stores whatever the wrapper's TryGetNode returns and disposes it afterwards; a null
        /// result skips the store. The trace text is built only when trace logging is enabled.
        /// </summary>
        private void Store(ICollectorStatusNode node)
        {
            using (var nodeToStore = node.TryGetNode())
            {
                if (nodeToStore == null)
                    return;

                _server.Store(nodeToStore, EnumStoreMode.Update);

                if (Log.IsTraceEnabled)
                    Log.Trace("Config storing: " + nodeToStore.ToStringPresentation(true));
            }
        }

        private static readonly ILog Log = LogManager.GetCurrentClassLogger();
    }
}
