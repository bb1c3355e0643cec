// Lost from the tree; written from its callers (SnapshotWorkflowManager, ManagementApiWorkflowManager,
// MsGraphApiWorkflowManager): looks through the monitoring plans on the configuration server for
// one that audits the same tenant as the given connection.
using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.AzureApi;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;

namespace Ellavan.O365.AzureAd.AzureAdHelper
{
    public static class MonitoringPlanSearcher
    {
        /// <summary>
        /// Finds the first Teams monitoring plan with a scope item named after the connection's
        /// tenant (names compared ignoring case).
        /// </summary>
        public static bool TryGetTeamsConfigurationByConnection(IAuthenticatedClient client, out CommonContainerConfiguration monitoringPlan)
        {
            monitoringPlan = CommonContainerConfigurationProvider
                .GetContainerConfiguration(AzureAdConfigurationProvider.TeamsAuditedSystemGuid)
                .FirstOrDefault(plan => plan.ScopeCommonSettings != null && plan.ScopeCommonSettings.Any(scope =>
                    string.Equals(scope.Name, client.TenantName, StringComparison.OrdinalIgnoreCase)));
            return monitoringPlan != null;
        }

        /// <summary>
        /// STAND-IN: the audited-system id of the mailbox audit (Nomba) monitoring plans is not
        /// held anywhere in the tree, so no plan can be matched; the search reports none and the
        /// callers collect without the mailbox origin.
        /// </summary>
        public static bool MailboxAuditConfigurationExists(IAuthenticatedClient client)
        {
            Trace.TraceWarning("Mailbox audit monitoring plan lookup is not available; tenant '{0}' is treated as having none.", client?.TenantName);
            return false;
        }
    }
}
