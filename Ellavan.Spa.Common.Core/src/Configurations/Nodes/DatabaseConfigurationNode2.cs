/*
 * Gives the same two database configuration children as the path-based variant, but reads them as
 * direct children of a node the caller already holds, using CheckChildByName instead of config
 * server lookups. The ownership flag set at construction decides whether disposing this wrapper
 * also disposes that node.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class DatabaseConfigurationNode2 : IDatabaseConfigurationNode, IDisposable
    {
        private readonly bool _ownsNode;
        private readonly IACNode _source;

        public DatabaseConfigurationNode2(IACNode source, bool ownsNode)
        {
            if (null == source) throw new ArgumentNullException(nameof(source));

            _source = source;
            _ownsNode = ownsNode;
        }

        protected IACNode Source
        {
            get { return _source; }
        }

        public IACNode GetBulkImportConfigurationNode()
        {
            return Source.CheckChildByName(AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.BulkImportConfiguration.Name);
        }

        public IACNode GetDeadLockRetryConfigurationNode()
        {
            return Source.CheckChildByName(AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.DeadLockRetryConfiguration.Name);
        }

        /// <summary>
        /// The source is touched only on the explicit Dispose path and only when this instance owns
        /// it, so a shared node stays usable by its other holders.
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
