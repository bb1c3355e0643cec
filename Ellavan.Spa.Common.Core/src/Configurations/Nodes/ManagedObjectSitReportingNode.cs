/*
 * Resolves the state-in-time reporting settings of one collector under one managed object. It
 * builds an absolute path from the tree root and fetches optional children from the given config
 * server. The constructor computes the base path once, and each getter appends one child name and
 * calls RetrieveByPathIfExists, so any of the three sections may be absent. The server is supplied
 * by the caller and is not disposed here.
 */
using System;

using Common.Logging;

using Ellavan.AuditCore;
using Ellavan.Spa.Common.Configurations.Intrfaces;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Wrappers;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class ManagedObjectSitReportingNode : IManagedObjectSitReportingNode
    {
        /// <summary>
        /// Protected so subclasses can issue their own queries against the same server.
        /// </summary>
        protected IConfigServer configServer;
        private string stateInTimeReportingPath;

        public ManagedObjectSitReportingNode(IConfigServer configServer, string managedObjectId, string collectorId)
        {
            this.configServer = configServer;
            var managedObjectPath = NodeExtensions.BuildPath(Configurations.Interfaces.Nodes.Root.Name, Configurations.Interfaces.Nodes.Root.ManagedObjects.Name, managedObjectId);
            // For managed object mo1 and collector c1, the base is
            // Root/ManagedObjects/mo1/AuditedSystems/c1/SPAConfiguration/StateInTimeReporting,
            // with each segment taken from the configured node names.
            stateInTimeReportingPath = NodeExtensions.BuildPath(managedObjectPath, Configurations.Interfaces.Nodes.AuditedSystems.Name, collectorId, Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.SPAConfiguration.Name,
                                                     Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.Name);
        }

        public IACNode GetCollectConfigurationNode()
        {
            // All three getters follow the same pattern: the base path plus one child name, then
            // an if-exists lookup.
            var path = NodeExtensions.BuildPath(stateInTimeReportingPath, Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.CollectConfiguration.Name);
            var node = configServer.RetrieveByPathIfExists(path);
            return node;
        }

        public IACNode GetTimeoutConfigurationNode()
        {
            var path = NodeExtensions.BuildPath(stateInTimeReportingPath, Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.TimeoutConfiguration.Name);
            var node = configServer.RetrieveByPathIfExists(path);
            return node;
        }

        public IACNode GetDatabaseConfigurationNode()
        {
            var path = NodeExtensions.BuildPath(stateInTimeReportingPath, Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.Name);
            var node = configServer.RetrieveByPathIfExists(path);
            return node;
        }

        /// <summary>
        /// The server is supplied by the caller, so this class has nothing of its own to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // nothing to do
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

    }
}
