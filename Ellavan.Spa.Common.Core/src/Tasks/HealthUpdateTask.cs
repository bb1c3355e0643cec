/*
 * Pushes the collector status of each health daemon node to the config server. Callers fill Items
 * with node names and statuses, then call Execute, which for each entry opens a
 * CollectorStatusNode, merges the node's previously stored item states into a clone of the status,
 * and writes the result back. A DefaultDataCollectionCollectorStatus is written through its own
 * setter, and any other status through SetStatus.
 */
using System.Collections.Generic;
using System.Globalization;
using Ellavan.AuditCore;
using Ellavan.Spa.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Common.Logging;

namespace Ellavan.Spa.Common.Core.Tasks
{
    /// <summary>
    /// Represents a task that updates status of health daemons.
    /// </summary>
    public class HealthUpdateTask
    {
        /// <summary>
        /// Keyed by node name. Execute enumerates it, so adding or removing entries while Execute
        /// runs makes the enumerator throw.
        /// </summary>
        private readonly IDictionary<string, CollectorStatus> _items;
        private readonly IConfigServer _configServer;
        private readonly string _auditSystem;

        /// <summary>
        /// Creates an instance of <see cref="HealthUpdateTask"/> class.
        /// </summary>
        /// <param name="configServer">The ConfigServer instance.</param>
        /// <param name="auditSystem">The audit system name.</param>
        public HealthUpdateTask(IConfigServer configServer, string auditSystem)
        {
            if (configServer == null)
                throw new System.ArgumentNullException("configServer");
            if (auditSystem == null)
                throw new System.ArgumentNullException("auditSystem");

            _configServer = configServer;
            _auditSystem = auditSystem;
            _items = new Dictionary<string, CollectorStatus>();
        }

        private static readonly ILog _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets a collection of health daemon health states.
        /// </summary>
        public IDictionary<string, CollectorStatus> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Updates status of health daemons stored in <see cref="Items"/>.
        /// </summary>
        public void Execute()
        {
            foreach (var item in Items)
                Update(item.Key, item.Value);
        }

        private void Update(string node, CollectorStatus status)
        {
            // The node is disposed once this node's status has been written, including on the
            // early return.
            using(var statusNode = new CollectorStatusNode(_configServer, node, _auditSystem))
            {
                var newStatus = UpdateItemStates(status, statusNode);

                var defaultCollectorStatus = newStatus as DefaultDataCollectionCollectorStatus;
                // The default-collection subtype goes through its dedicated setter, and the return
                // skips SetStatus, so each node gets exactly one write.
                if (defaultCollectorStatus != null)
                {
                    _log.TraceFormat(CultureInfo.InvariantCulture, "Update Config Server with task \"{0}\" for node \"{1}\", Last Collection=\"{2}\"",
                                     defaultCollectorStatus.State,
                                     node,
                                     defaultCollectorStatus.LastDataCollectionTime);
                    statusNode.SetDefaultDataCollectionStatus(defaultCollectorStatus);
                    return;
                }

                _log.TraceFormat(CultureInfo.InvariantCulture, "Update Config Server with task \"{0}\" for node \"{1}\".",
                                                                 newStatus.State, node);
                statusNode.SetStatus(newStatus);
            }
        }

        private CollectorStatus UpdateItemStates(CollectorStatus status, CollectorStatusNode node)
        {
            var newStatus = status.Clone();
            var itemStatus = node.TryGetStatus();
            // With no stored status on the node, the clone is returned without any LastState
            // merging.
            if (itemStatus == null)
                return newStatus;
            foreach (var itemState in newStatus.ItemStates)
            {
                var oldItemState = itemStatus.ItemStates.TryGetValue(itemState.Key, null);
                // For an item now RunInProgress, LastState keeps the last state that was not a
                // run. For example, a stored "Completed" becomes the LastState. If the stored
                // state is itself RunInProgress with LastState "Failed", "Failed" is carried over.
                // A null or empty stored state leaves LastState untouched.
                if (itemState.Value.State == ItemStatus.RunInProgress.ToString() &&
                    !string.IsNullOrEmpty(oldItemState?.State))
                {
                    if (oldItemState.State == ItemStatus.RunInProgress.ToString())
                        itemState.Value.LastState = oldItemState.LastState;
                    else
                        itemState.Value.LastState = oldItemState.State;
                }
            }

            return newStatus;
        }
    }
}
