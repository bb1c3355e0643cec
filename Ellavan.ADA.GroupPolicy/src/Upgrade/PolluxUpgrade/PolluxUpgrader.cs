/*
 * Decides whether a scope needs a re-synchronization that collects a Group Policy snapshot with
 * file cache, and runs it. Upgrade state is kept by an UpgradeManager rooted in the scope's
 * repository directory. The constructor loads the timeout from the upgrade settings before
 * building that manager. Upgrade returns at once if the manager reports no upgrade needed. If
 * initial collection, a recorded data collection time or a last GP snapshot is missing, it saves
 * success without collecting. Otherwise it runs the default GP workflow component, saving true on
 * success or false and rethrowing on failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.GroupPolicy.Properties;
using Ellavan.ADA.GroupPolicy.Workflow;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.ADA.Workflow.Upgrade;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.Cancellation;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.Upgrade.PolluxUpgrade
{
    internal class PolluxUpgrader : IUpgrader
    {
        private static readonly double DefaultSnapshotLifetime = 9.9;
        /// <summary>
        /// Static and reassigned by every constructor, so all instances share the value set by the
        /// most recent construction.
        /// </summary>
        private static TimeSpan GpDataCollectionTimeout;
        
        private readonly ScopeCommonSettings scopeSettings;
        private readonly CommonContainerConfiguration configuration;
        private readonly UpgradeManager upgradeManager;
        private readonly ICancellationToken cancellationToken;

        public PolluxUpgrader(ScopeCommonSettings scopeSettings, CommonContainerConfiguration configuration, ICancellationToken cancellationToken)
        {
            this.scopeSettings = scopeSettings;
            this.configuration = configuration;
            var settingsMgr = new UpgradeSettingsManager(Path.Combine(RepositoryFactory.CreateStaRepository(configuration.CommonSettings.AuditArchive, scopeSettings).BaseDirectory, UpgradeSettingsManager.UpgradeFolderName));
            settingsMgr.Load();
            // Must be set before CreateUpgradeManager runs below, because that static method reads
            // this field.
            GpDataCollectionTimeout = TimeSpan.FromSeconds(settingsMgr.Settings.UpgradeTimeoutSec);

            this.upgradeManager = CreateUpgradeManager(configuration.CommonSettings.AuditArchive, scopeSettings);
            this.cancellationToken = cancellationToken;
        }

        public bool UpgradeRequired()
        {
            // Both conditions must hold; Upgrade checks them separately so it can save a result
            // when only the first holds.
            return upgradeManager.UpgradeRequired() && await_UPGRADE_GP_FILE_CACHE();
        }

        private static UpgradeManager CreateUpgradeManager(AuditArchiveSettings auditArchiveSettings, ScopeCommonSettings scopeSettings)
        {
            return new UpgradeManager(RepositoryFactory.CreateStaRepository(auditArchiveSettings, scopeSettings.Name, scopeSettings.Id).BaseDirectory, DefaultSnapshotLifetime, DateTime.UtcNow, GpDataCollectionTimeout);
        }

        /// <summary>
        /// Checks three prerequisites in order and returns false at the first one that is not met.
        /// </summary>
        private bool await_UPGRADE_GP_FILE_CACHE()
        {
            GpInitialCompletionManager completionManager = new GpInitialCompletionManager(this.configuration.CommonSettings);
            if (!completionManager.IsInitialCompeleted(this.scopeSettings))
                return false;

            var dataCollectionTimeStampSettingsManager = new GroupPolicyDataCollectionSettingsHelper().CreateSettingsManager(configuration.CommonSettings.AuditArchive, scopeSettings);
            dataCollectionTimeStampSettingsManager.Load();
            // A TimeOfSnapshot of DateTime.MinValue is treated as no recorded collection.
            if (dataCollectionTimeStampSettingsManager.Settings.SnapshotSettings.TimeOfSnapshot == DateTime.MinValue)
                return false;

            var snapshot_with_GPO_file_cache = SnapshotRepositoryHelper.GetLastCollectedGpSnapshot(this.scopeSettings, this.configuration.CommonSettings.AuditArchive);
            // True only when a last collected GP snapshot is found for this scope.
            return snapshot_with_GPO_file_cache != null;
        }

        public void Upgrade()
        {
            if (!this.upgradeManager.UpgradeRequired())     // если обновление не требуется, то выходим
                return;

            if (!await_UPGRADE_GP_FILE_CACHE())      // если данные о первом сборе не получены, то сохраняем результат (= актуально)
            {
                Trace.TraceInformation("Streaming collection is not available");
                // The state is saved as successful even though no collection ran.
                this.upgradeManager.Save(true);
                return;
            }

            Trace.TraceInformation("Active Directory instance is being re-synchronized to collect GPO Snapshot with file cache: " + this.scopeSettings.Name);
            try
            {
                CollectGPOSnapshotWithFileCache();      // запускаем ресинхронизацию
                Trace.TraceInformation("Re-synchronization successfully completed for AD instance " + this.scopeSettings.Name);

                this.upgradeManager.Save(true);         // сохраняем результат, только ресинхронизация прошла успешно
                Trace.TraceInformation("Re-synchronization is completed for AD instance " + this.scopeSettings.Name);

            }
            catch
            {
                // The failed state is saved before rethrowing, so the caller still gets the
                // original exception.
                this.upgradeManager.Save(false);        // сохраняем результат, что ресинхронизация не была успешной
                throw;
            }
        }

        private void CollectGPOSnapshotWithFileCache()
        {
            var AuditCoreServiceExecutable = Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), "AuditCoreService.exe");
            var tempFileName = FileHelper.CreateTempFileName(RepositoryFactory.CreateStaRepository(configuration.CommonSettings.AuditArchive, this.scopeSettings).RealTimeDirectory);
                        
            // The component runs synchronously with this upgrader's cancellation token and a
            // three-day timeout argument.
            var executeWorkflowComponent = GpWorkflowComponentsFactory.GetDefaultWorkflowComponentCreator(this.scopeSettings, this.configuration, TimeSpan.FromDays(3), null, "AuditCoreService.exe").Create();
            var result = executeWorkflowComponent.Run(this.cancellationToken);
            // Only a Failed status throws; any other status counts as success for the caller.
            if (result.Status == WorkflowComponentStatus.Failed)
                throw new Exception(string.Format(Resources.UpgrageError, result.Description));
        }
    }
}
