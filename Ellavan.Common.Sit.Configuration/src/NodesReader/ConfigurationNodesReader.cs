/*
 * Looks up nodes in the configuration server tree for one audited system. Fixed paths are built
 * with NodeHelper to reach the root, common settings, collectors metadata and active storage
 * nodes. Containers under ManagedObjects are kept only when they hold this audited system. Their
 * scope item children are filtered by a caller-supplied node-type predicate. The cancellation
 * token is checked before each lookup, so a cancelled operation stops at the next call.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Tracer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.Sit.Configuration.NodesReader
{
    public class ConfigurationNodesReader : IConfigurationNodesReader
    {
        private readonly string auditedSystemId;
        private readonly ICancellationToken cancellationToken;
        private readonly IProvider<IConfigServer> configServerProvider;
        private readonly ITracer tracer;
        private readonly Func<string, bool> checkItemTypeFunc;

        public ConfigurationNodesReader(
            IProvider<IConfigServer> configServerProvider,
            string auditedSystemId,
            Func<string, bool> checkItemTypeFunc,
            ICancellationToken cancellationToken,
            ITracer tracer
            )
        {
            this.configServerProvider = Throw.IfNullElseReturn(configServerProvider, nameof(configServerProvider));
            this.auditedSystemId = Throw.IfNullOrEmptyElseReturn(auditedSystemId, nameof(auditedSystemId));
            this.cancellationToken = cancellationToken;
            this.tracer = Throw.IfNullElseReturn(tracer, nameof(tracer));
            // The predicate receives each scope item's NodeType and decides whether GetItemNodes
            // returns that item.
            this.checkItemTypeFunc = checkItemTypeFunc;
        }

        public IACNode GetRootNode()
        {
            this.cancellationToken.ThrowIfCancellationRequested();
            return this.configServerProvider.Get().RetrieveByPathIfExists(NodeNames.Root.Name);
        }

        public IACNode GetCommonSettingsNode()
        {
            this.cancellationToken.ThrowIfCancellationRequested();

            return this.configServerProvider.Get().RetrieveByPathIfExists(NodeHelper.BuildPath(
                NodeNames.Root.Name,
                NodeNames.Root.CommonSettings.Name));
        }

        public ICollection<IACNode> GetContainerNodes()
        {
            var result = new List<IACNode>();
            var rootNode = this.GetRootNode();
            // Root and ManagedObjects are required here, unlike in the plain getters, so a missing
            // one raises an error instead of returning an empty list.
            Throw.IfNull(rootNode, nameof(rootNode));

            var managedObjects = rootNode.GetChildByName(NodeNames.Root.ManagedObjects.Name);
            Throw.IfNull(managedObjects, nameof(managedObjects));

            // Enumeration goes through the cancellation token, so a long container scan can be
            // interrupted partway through.
            var containers = managedObjects.GetChildrenDict().Select(item => item.Value).ToCancellableEnumerable(this.cancellationToken);
            foreach (var container in containers)
            {
                // The null-conditional call means a container without an AuditedSystems child
                // yields a null auditedSystem and is skipped. Both child nodes are disposed after
                // the check, while the container itself is returned without being disposed.
                using (var auditedSystems = container.CheckChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.Name))
                using (var auditedSystem = auditedSystems?.CheckChildByName(this.auditedSystemId))
                {
                    if (auditedSystem != null)
                    {
                        result.Add(container);
                    }
                }
            }
            return result;
        }

        public IACNode GetCollectorsNode()
        {
            this.cancellationToken.ThrowIfCancellationRequested();

            return this.configServerProvider.Get().RetrieveByPathIfExists(NodeHelper.BuildPath(
                NodeNames.Root.Name,
                NodeNames.Root.MetaInformation.Name,
                NodeNames.Root.MetaInformation.Collectors.Name));
        }

        public IACNode GetActiveStorageNode()
        {
            this.cancellationToken.ThrowIfCancellationRequested();

            return this.configServerProvider.Get().RetrieveByPathIfExists(NodeHelper.BuildPath(
                NodeNames.AuditArchiveRoot.Name,
                NodeNames.AuditArchiveRoot.LongTermStorage.Name,
                NodeNames.AuditArchiveRoot.LongTermStorage.ActiveStorage.Name));
        }

        public ICollection<IACNode> GetItemNodes(string managedObjectId)
        {
            // First throws if no container with this audited system has the given name, so an
            // unknown id raises an error rather than returning an empty collection.
            var containerNode = this.GetContainerNodes().First(node => node.Name == managedObjectId);
            return this.GetItemNodes(containerNode);
        }

        public ICollection<IACNode> GetItemNodes(IACNode containerNode)
        {
            // Path walked: container, AuditedSystems, the audited system id, ScopeItems, then the
            // children whose NodeType passes the predicate.
            return containerNode
                .GetChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.Name)
                .GetChildByName(this.auditedSystemId)
                .GetChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.Name)
                .GetChildrenDict()
                .Where((item) => this.checkItemTypeFunc(item.Value.NodeType))
                .Select(item => item.Value)
                .ToList();
        }

        public IACNode GetContainerNodeFromItemNode(IACNode itemNode)
        {
            // Four parents reverse the path used by GetItemNodes: item, ScopeItems, audited system
            // id, AuditedSystems, container.
            return itemNode.GetParent().GetParent().GetParent().GetParent();
        }
    }
}
