/*
 * Reads the same three state-in-time reporting sections as the path-based variant, but from a node
 * handed in directly rather than from a config server. The held node is expected to be the
 * StateInTimeReporting node itself, since each getter checks for a direct child by name. Whether
 * disposal reaches that node depends on ownsNode.
 */
using System;

using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;


namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class ManagedObjectSitReportingNode2 : IManagedObjectSitReportingNode
    {
        private readonly bool ownsNode;
        private readonly IACNode source;

        public ManagedObjectSitReportingNode2(IACNode source, bool ownsNode)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            this.source = source;
            this.ownsNode = ownsNode;
        }

        protected IACNode Source => this.source;

        public IACNode GetCollectConfigurationNode()
        {
            // CheckChildByName is used for all three sections, matching the optional lookups of
            // ManagedObjectSitReportingNode.
            var result = this.Source.CheckChildByName(Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.CollectConfiguration.Name);
            return result;
        }

        public IACNode GetTimeoutConfigurationNode()
        {
            var result = this.Source.CheckChildByName(Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.TimeoutConfiguration.Name);
            return result;
        }

        public IACNode GetDatabaseConfigurationNode()
        {
            var result = this.Source.CheckChildByName(Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.Name);
            return result;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only an owned source is disposed; a borrowed one remains the caller's to
                // release.
                if (this.ownsNode)
                {
                    this.Source.Dispose();
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
