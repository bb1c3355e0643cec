/*
 * Locates the SPA configuration node of one collector under one managed object and resolves that
 * node's children through the config server. The constructor builds the base path by joining the
 * root name, the managed objects name, the managed object id, the audited systems name, the
 * collector id and the SPA configuration name. Child lookups append a child name to that base path
 * on each call. Dispose leaves the server to the caller.
 */
using System.Diagnostics.CodeAnalysis;
using Ellavan.AuditCore;
using static Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditedSystems;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed",
        MessageId = "server", Justification = "Object is accessed by user")]
    public class SpaConfigurationNode : ISpaConfigurationNode
    {
        private readonly IConfigServer _configServer;
        private string spaConfigurationPath;

        public SpaConfigurationNode(IConfigServer server, string managedObjectId, string collectorId)
        {
            this._configServer = server;

            string managedObjectPath = NodeExtensions.BuildPath(new[] { Interfaces.Nodes.Root.Name,
                                     Interfaces.Nodes.Root.ManagedObjects.Name,
                                     managedObjectId });

            // The managed object path computed above becomes the first segment here, so the
            // collector's SPA configuration is nested under that object's audited systems.
            this.SpaConfigurationPath = NodeExtensions.BuildPath(new[] { managedObjectPath, Interfaces.Nodes.AuditedSystems.Name, collectorId, Interfaces.Nodes.AuditedSystems.CollectorNode.SPAConfiguration.Name });
        }

        protected IConfigServer Server { get { return _configServer; } }

        /// <summary>
        /// The setter is public, so changing the path redirects every later child lookup to another
        /// base node.
        /// </summary>
        public string SpaConfigurationPath
        {
            get { return spaConfigurationPath; }
            set { spaConfigurationPath = value; }
        }

        public IACNode GetStateInTimeReportingNode()
        {
            // Rebuilt on each call from the current SpaConfigurationPath, so a changed path takes
            // effect at once.
            string stateInTimeReportingPath = NodeExtensions.BuildPath(new[] { SpaConfigurationPath, Interfaces.Nodes.AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.Name });
            return Server.RetrieveByPathIfExists(stateInTimeReportingPath);
        }

        protected virtual void Dispose(bool disposing)
        {}

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
