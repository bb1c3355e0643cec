/*
 * Locates the bulk-import and dead-lock-retry children of a collector's database configuration by
 * absolute path in the config server. The constructor joins the fixed segments once: root, managed
 * objects, the managed object ID, audited systems, the collector ID, SPA configuration,
 * state-in-time reporting and database configuration. Each getter then appends one child name and
 * asks the server for that node with RetrieveByPathIfExists.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class DatabaseConfigurationNode : IDatabaseConfigurationNode, IDisposable
    {
        protected IConfigServer configServer;
        private string _basePath;

        public DatabaseConfigurationNode(IConfigServer configServer, string managedObjectId, string collectorId)
        {
            this.configServer = configServer;
            string managedObjectPath = NodeExtensions.BuildPath(Root.Name, Root.ManagedObjects.Name, managedObjectId);
            _basePath = NodeExtensions.BuildPath(managedObjectPath,
                AuditedSystems.Name,
                collectorId,
                AuditedSystems.CollectorNode.SPAConfiguration.Name,
                AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.Name,
                AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.Name);
        }

        public IACNode GetBulkImportConfigurationNode()
        {
            string path = NodeExtensions.BuildPath(_basePath, AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.BulkImportConfiguration.Name);
            return configServer.RetrieveByPathIfExists(path);
        }

        /// <summary>
        /// Empty because the instance holds only a server reference and a path string; subclasses
        /// can override it to release their own resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public IACNode GetDeadLockRetryConfigurationNode()
        {
            string path = NodeExtensions.BuildPath(_basePath, AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.DeadLockRetryConfiguration.Name);
            return configServer.RetrieveByPathIfExists(path);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
