/*
 * Tracks for each scope whether the initial summary report has been sent. The flag lives in
 * InitialDataCollectionSettings, stored under the scope's base managed-object path. Both methods
 * build a new path manager and settings manager on each call and load from storage, so nothing is
 * cached between calls and a value saved by one call is seen by the next.
 */
using System.Diagnostics;
using Ellavan.Auditing.Workflow.InitialCompletionServices;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.O365.AzureAd.Reporting
{
    public class AzureAdInitialCompletionManager: InitialCompletionManager
    {
        private readonly CommonSettings _commonSettings;
        public AzureAdInitialCompletionManager(CommonSettings commonSettings)
        {
            _commonSettings = commonSettings;
        }

        public override bool IsInitialCompeleted(ScopeCommonSettings scopeItem)
        {
            var managedobject = new RepositoryPathManager(scopeItem.Id, _commonSettings.AuditArchive.ShortTermArchivePath);
            var manager = new InitialDataCollectionSettingsManager(managedobject.GetBaseManagedObjectPath());

            // Settings must be loaded before reading; the flag returned is the stored value.
            manager.Load();
            Trace.TraceInformation($@"Save settings - {manager.Settings}");

            return manager.Settings.InitialSummaryReportSent;
        }

        public override void SetInitialCompleted(ScopeCommonSettings scopeItem)
        {
            var managedobject = new RepositoryPathManager(scopeItem.Id, _commonSettings.AuditArchive.ShortTermArchivePath);
            var manager = new InitialDataCollectionSettingsManager(managedobject.GetBaseManagedObjectPath());

            manager.Load();
            Trace.TraceInformation($@"Save settings - {manager.Settings}");

            // The stored settings are loaded first and only this flag is changed before Save
            // writes them back.
            manager.Settings.InitialSummaryReportSent = true;
            manager.Save();
        }
    }
}
