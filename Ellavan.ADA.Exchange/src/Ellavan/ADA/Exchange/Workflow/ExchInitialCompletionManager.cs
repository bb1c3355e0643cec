/*
 * Answers whether initial collection is done for a scope item. It checks whether Exchange
 * data-collection settings exist in the audit archive named by the common settings it was given.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Settings;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow.InitialCompletionServices;

namespace Ellavan.ADA.Exchange.Workflow
{
    public class ExchInitialCompletionManager : InitialCompletionManager
    {
        private readonly CommonSettings commonSettings;
        public ExchInitialCompletionManager(CommonSettings commonSettings)
        {
            this.commonSettings = commonSettings;
        }

        public override bool IsInitialCompeleted(ScopeCommonSettings scopeItem)
        {
            var dataSettings = new ExchangeDataCollectionSettingsHelper();
            // Completion is inferred only from stored settings being present in the archive; no
            // other flag is consulted.
            return dataSettings.SettingsExist(this.commonSettings.AuditArchive, scopeItem);
        }

        public override void SetInitialCompleted(ScopeCommonSettings scopeItem)
        {
            throw new System.NotImplementedException();
        }
    }
}
