/*
 * Reads the zero-session and historical-session settings as direct children of a caller-supplied
 * node, looked up by name; it is the node-wrapping counterpart of the path-based dead-lock retry
 * reader. Unlike that reader it adds no retry segment, so both children are looked up one level
 * below the source itself.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class DeadLockRetryConfigurationNode2 : IDeadLockRetryConfigurationNode, IDisposable
    {
        private readonly bool _ownsNode;
        private readonly IACNode _source;

        public DeadLockRetryConfigurationNode2(IACNode source, bool ownsNode)
        {
            if (null == source) throw new ArgumentNullException(nameof(source));

            _source = source;
            _ownsNode = ownsNode;
        }

        protected IACNode Source
        {
            get { return _source; }
        }

        /// <summary>
        /// The source is disposed only from Dispose() and only if ownership was passed in at
        /// construction.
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

        public IACNode GetZeroSessionSettingsNode()
        {
            return Source.CheckChildByName(AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.DeadLockRetryConfiguration.ZeroSessionConfiguration.Name);
        }

        public IACNode GetHistoricalSessionSettingsNode()
        {
            return Source.CheckChildByName(AuditedSystems.CollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.DeadLockRetryConfiguration.HistoricalSessionConfiguration.Name);
        }
    }
}
