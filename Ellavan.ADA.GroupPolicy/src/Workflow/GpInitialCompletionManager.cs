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

        /// <summary>
        /// Added (the abstract member had no override here): completion is the settings file
        /// IsInitialCompeleted looks for, so the stored settings, or fresh ones, are saved to it.
        /// </summary>
        public override void SetInitialCompleted(ScopeCommonSettings scopeItem)
        {
            var manager = new GroupPolicyDataCollectionSettingsHelper().CreateSettingsManager(commonSettings.AuditArchive, scopeItem);
            manager.Load();
            manager.Save();
        }
    }
}
