// The state-in-time service's jobs, written from their caller (StateInTimeManager): one job a
// audited system, keyed by the system's id in the configuration store, with its snapshot worker
// and the subscription that tells it a new update command was stored.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.GroupPolicy;
using Ellavan.ADA.StorageAuditConfiguration;
using Ellavan.AuditCore;

namespace Ellavan.ADA.StorageAudit
{
    /// <summary>The ids the state-in-time configuration of each audited system is stored under.</summary>
    internal static class StateInTimeManagerSettings
    {
        public static readonly string ADConnectionId = ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid.ToString();

        public static readonly string GPConnectionId = GroupPolicySettings.GroupPolicyAuditedSystemGuid.ToString();
    }

    internal class ArchiveJob
    {
        public string ConnectionId { get; set; }

        public IAuditedSystemStateInTimeManager StateInTimeManager { get; set; }

        public JobSubscriptions ChangeLogManager { get; set; }
    }

    /// <summary>
    /// Watches the update command nodes; a command stored for this audited system (not the data
    /// there when the subscription starts) raises ChangeApplied with the system's id, as long as
    /// the command node can still be read.
    /// </summary>
    internal class JobSubscriptions
    {
        private readonly IConfigServer configServer;
        private readonly string connectionId;
        private IConfigServerSubscription subscription;

        public event Action<string> ChangeApplied;

        public JobSubscriptions(IConfigServer configServer, string connectionId)
        {
            this.configServer = configServer;
            this.connectionId = connectionId;
        }

        public void Start()
        {
            subscription = ConfigSubscriptionsMgrFactory.GetInstance().CreateSubscription(
                EnumSubscribeOptions.Node | EnumSubscribeOptions.Subtree, EnumNodeModifyContent.All,
                StateInTimeConfigStorePaths.UpdateSitCommandNodeName, OnTriggered);
            subscription.Start();
        }

        public void Stop()
        {
            if (subscription == null)
                return;
            subscription.Triggered -= OnTriggered;
            ConfigSubscriptionsMgrFactory.GetInstance().RemoveSubscription(subscription);
            subscription = null;
        }

        private void OnTriggered(IConfigServerSubscription source, bool initialData, IEnumerable<ISubscribeModification> modifications)
        {
            if (initialData)
                return;
            string commandPath = SitNodePathAccessor.UpdateSitCommandNodePath(connectionId);
            // A command stored with its parent node is heard as a change of the parent, a change
            // inside it as a change of one of its nodes.
            bool stored = modifications.Select(m => m.Path.Trim('\\')).Any(path =>
                string.Equals(path, commandPath, StringComparison.OrdinalIgnoreCase)
                || commandPath.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(commandPath + "\\", StringComparison.OrdinalIgnoreCase));
            if (stored && configServer.RetrieveByPathIfExists(commandPath) != null)
                ChangeApplied?.Invoke(connectionId);
        }
    }
}
