// Lost from the tree; written from its callers (AzureAdContainerWorkflow, MsTeamsContainerWorkflow):
// asks the state-in-time service whether the scope item's monitoring plan and item are already
// monitored; the client throws DuplicateItemException when they are.
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.O365.AzureServiceClient.StateInTime;

namespace Ellavan.O365.AzureAd.AzureAdHelper
{
    public static class ItemDuplicateValidator
    {
        public static void Validate(ScopeCommonSettings scope)
        {
            using (var client = new AzureStateInTimeServiceClient())
            {
                client.ValidateItem(scope.ContainerId, scope.Id);
            }
        }
    }
}
