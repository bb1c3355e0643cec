/*
 * Locates the zero-session and historical-session settings under a collector's dead-lock retry
 * configuration by absolute path in the config server. The constructor builds a base path that
 * ends at the database configuration node, not at the retry node. Each getter therefore appends
 * two segments, the dead-lock retry name and then the session name, before calling
 * RetrieveByPathIfExists.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class DeadLockRetryConfigurationNode : IDeadLockRetryConfigurationNode, IDisposable
    {
        protected IConfigServer configServer;
        private string _basePath;

        public DeadLockRetryConfigurationNode(IConfigServer configServer, string managedObjectId, string collectorId)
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

        /// <summary>
        /// Nothing to release: the instance holds only the server reference and a path string.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IACNode GetZeroSessionSettingsNode()
        {
            // The result is the base path, then the retry node's name, then the zero-session
            // node's name; without the retry segment the lookup would land one level too high,
            // directly under the database configuration.
            string path = NodeExtensions.BuildPath(_basePath,
                AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.DeadLockRetryConfiguration.Name,
                AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.DeadLockRetryConfiguration.ZeroSessionConfiguration.Name);
            return configServer.RetrieveByPathIfExists(path);
        }

        public IACNode GetHistoricalSessionSettingsNode()
        {
            string path = NodeExtensions.BuildPath(_basePath,
                AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.DeadLockRetryConfiguration.Name,
                AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.DeadLockRetryConfiguration.HistoricalSessionConfiguration.Name);
            return configServer.RetrieveByPathIfExists(path);
        }
    }
}
