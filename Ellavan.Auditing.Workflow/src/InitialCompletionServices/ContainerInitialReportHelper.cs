/*
 * Says whether initial completion is still needed. It returns true unless the completion manager
 * reports at least one scope as completed, and it also returns true when there are no scopes. The
 * loop stops at the first completed scope.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.Auditing.Workflow.InitialCompletionServices
{
    public class ContainerInitialReportHelper
    {
        public static bool IsNeedInitial(InitialCompletionManager completionManager, CommonContainerConfiguration commonContainerConfiguration)
        {
            bool result = false;
            foreach (ScopeCommonSettings item in commonContainerConfiguration.ScopeCommonSettings)
            {
                result = completionManager.IsInitialCompeleted(item);
                if (result) break;
            }

            return !result;
        }
    }
}
