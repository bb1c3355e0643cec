/*
 * Exposes six state-in-time reporting setting groups of a scope item as direct children of a node
 * the caller supplies. Each getter looks up one child with CheckChildByName, using a name constant
 * from the SpaCore scope-item node tree, so nothing is read from a config server. Disposal
 * releases that source only when ownership was handed over at construction.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;
using SpaCoreNodes = Ellavan.Spa.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class ItemSitReportingNode2 : IItemSitReportingNode, IDisposable
    {
        private readonly bool _ownsNode;
        private readonly IACNode _source;

        public ItemSitReportingNode2(IACNode source, bool ownsNode)
        {
            // A null source is rejected here so the getters and Dispose can use Source without
            // further checks.
            if (null == source) throw new ArgumentNullException(nameof(source));

            _source = source;
            _ownsNode = ownsNode;
        }

        protected IACNode Source
        {
            get { return _source; }
        }

        public IACNode GetCollectConfigurationNode()
        {
            return Source.CheckChildByName(SpaCoreNodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.CollectConfiguration.Name);
        }

        public IACNode GetResolveAdConfigurationNode()
        {
            return Source.CheckChildByName(SpaCoreNodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ResolveAdConfiguration.Name);
        }

        public IACNode GetConnectionConfigurationNode()
        {
            return Source.CheckChildByName(SpaCoreNodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ConnectionConfiguration.Name);
        }

        public IACNode GetRequestConfigurationNode()
        {
            return Source.CheckChildByName(SpaCoreNodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.RequestConfiguration.Name);
        }

        public IACNode GetCertificateConfigurationNode()
        {
            return Source.CheckChildByName(SpaCoreNodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.CertificateConfiguration.Name);
        }

        public IACNode GetProxyConfigurationNode()
        {
            return Source.CheckChildByName(SpaCoreNodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ProxyConfiguration.Name);
        }

        /// <summary>
        /// Only explicit disposal releases the source, and only an owned one, so this wrapper does
        /// not dispose a source it shares with others.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            if (_ownsNode)
                Source.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
