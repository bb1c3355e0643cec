// Lost from the tree; written from its callers (the "ItemDuplicates" handlers of 101 and 106, whose
// answer 105's AzureStateInTimeServiceClient.ValidateItem reads: IsDuplicated, Message,
// ExistingScopeId): a scope item is a duplicate when another enabled Azure AD scope item, in any
// monitoring plan, names the same tenant.
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;

namespace Ellavan.O365.AzureAd.AzureAdHelper
{
    public static class ScopeItemHelper
    {
        public static void PrepareItemDuplicatesResponse(IACNode response, Guid monitoringPlan, Guid scopeItem)
        {
            var plans = CommonContainerConfigurationProvider.GetContainerConfiguration(AzureAdConfigurationProvider.AzureAdAuditedSystemGuid);

            string tenant = null;
            foreach (var plan in plans)
                foreach (var scope in plan.ScopeCommonSettings)
                    if (plan.Id == monitoringPlan && scope.Id == scopeItem)
                        tenant = scope.Name;

            response.SetAttribute("IsDuplicated", false);
            if (string.IsNullOrEmpty(tenant))
                return;

            foreach (var plan in plans)
            {
                if (!plan.AuditSystemSettings.Enabled)
                    continue;
                foreach (var scope in plan.ScopeCommonSettings)
                {
                    if (scope.Id == scopeItem || !string.Equals(scope.Name, tenant, StringComparison.OrdinalIgnoreCase))
                        continue;

                    response.SetAttribute("IsDuplicated", true);
                    response.SetAttribute("Message", "The tenant " + tenant + " is already monitored by the scope item " + scope.Id + " of the monitoring plan " + plan.Id + ".");
                    response.SetAttribute("ExistingScopeId", scope.Id);
                    return;
                }
            }
        }
    }
}
