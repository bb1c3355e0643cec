/*
 * Reads children of a SPA configuration node that has already been retrieved, looking them up by
 * name instead of by server path. It returns the state-in-time reporting child and the AIC child.
 * The ownsNode flag decides whether Dispose also disposes the wrapped node.
 */
using System;
using Ellavan.AuditCore;
using static Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditedSystems;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class SpaConfigurationNode2 : ISpaConfigurationNode
    {
        /// <summary>
        /// When true, disposing this wrapper also disposes source; when false, the caller keeps
        /// ownership.
        /// </summary>
        private readonly bool ownsNode;
        private readonly IACNode source;

        public SpaConfigurationNode2(IACNode source, bool ownsNode)
        {
            // Null is rejected up front, so the getters and Dispose can use Source without checks.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            this.source = source;
            this.ownsNode = ownsNode;
        }

        protected IACNode Source { get { return this.source; } }


        public IACNode GetStateInTimeReportingNode()
        {
            // Looks up a direct child of Source by name, so only the last name segment is needed
            // rather than a full path.
            return this.Source.CheckChildByName(Interfaces.Nodes.AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.Name);
        }

        public IACNode GetAicNode()
        {
            return this.Source.CheckChildByName(Interfaces.Nodes.AuditedSystems.CollectorNode.SPAConfiguration.AIC.Name);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && ownsNode)
            {
                this.Source.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
