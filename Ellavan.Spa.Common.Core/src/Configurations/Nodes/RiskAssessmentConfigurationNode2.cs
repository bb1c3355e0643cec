/*
 * Wraps a risk assessment configuration node that has already been retrieved and reads its proxy
 * child by name, without going to a config server. The ownsNode flag given at construction decides
 * whether disposing the wrapper also disposes the wrapped node.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class RiskAssessmentConfigurationNode2 : IRiskAssessmentConfigurationNode
    {
        private readonly IACNode source;
        private readonly bool ownsNode;

        public RiskAssessmentConfigurationNode2(IACNode source, bool ownsNode)
        {
            // Null is rejected up front, so the getter and Dispose can use Source without checks.
            if(source == null)
            {
                throw new ArgumentNullException("source");
            }

            this.source = source;
            this.ownsNode = ownsNode;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The node is disposed only when this wrapper owns it; with ownsNode false, the caller
            // remains responsible for disposing it.
            if (disposing && this.ownsNode)
            {
                this.Source.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IACNode GetProxyConfigurationNode()
        {
            return this.Source.CheckChildByName(Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.RiskAssessmentConfiguration.ProxyConfiguration.Name);
        }

        protected IACNode Source { get { return this.source; } }
    }
}
