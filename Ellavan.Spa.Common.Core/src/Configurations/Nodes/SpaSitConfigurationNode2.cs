/*
 * Wraps a SPA SIT configuration node that has already been retrieved and returns its risk
 * assessment configuration child by name, without a config server. The ownsNode flag decides
 * whether disposing the wrapper also disposes the wrapped node.
 */
using System;
using Ellavan.AuditCore;
using static Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditedSystems;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class SpaSitConfigurationNode2 : ISpaSitConfigurationNode
    {
        private readonly bool ownsNode;
        private readonly IACNode source;

        public SpaSitConfigurationNode2(IACNode source, bool ownsNode)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            this.source = source;
            this.ownsNode = ownsNode;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an owning wrapper disposes Source; otherwise the caller must dispose it.
            if (disposing && ownsNode)
            {
                Source.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IACNode GetRiskAssessmentConfigurationNode()
        {
            // Uses only the Name of the risk assessment node, relative to Source, whereas
            // SpaSitConfigurationNode uses the full Path from the root.
            return Source.CheckChildByName(Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.RiskAssessmentConfiguration.Name);
        }
        
        protected IACNode Source { get { return this.source; } } 
    }
}
