using Ellavan.Auditing.Workflow.InitialCompletionServices;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Common.Settings;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    public class GpInitialCompletionManager : InitialCompletionManager
    {
        private readonly CommonSettings commonSettings;

        public GpInitialCompletionManager(CommonSettings commonSettings)
        {
            this.commonSettings = commonSettings;
        }

        /// <summary>
        /// Initial collection counts as complete when saved group policy collection settings exist
        /// for the scope.
        /// </summary>
        public override bool IsInitialCompeleted(ScopeCommonSettings scopeItem)
        {
            var settingsHelper = new GroupPolicyDataCollectionSettingsHelper();
            return settingsHelper.SettingsExist(commonSettings.AuditArchive, scopeItem);
        }
    }
}
