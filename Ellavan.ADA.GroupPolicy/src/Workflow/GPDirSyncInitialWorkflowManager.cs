/*
 * Builds the workflow for an initial full Group Policy collection. A collector work item feeds
 * changes into a lazily built conveyor. A following action item records the session time as
 * LastFullDataCollectionTime in the scope's collector settings. It also copies the shared AD
 * snapshot time when one is available.
 */
using System;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.ADA.Common.Repository;
using System.Diagnostics;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    /// <summary>
    /// Creates the repository and session time once, in the constructor; CreateWorkflow reads both.
    /// </summary>
    internal class GpDirSyncInitialWorkflowManager
    {
        private readonly GroupPolicySettings setting;
        private readonly string errorFileName;
        private readonly ILoggerManager loggerManager;
        private readonly ILogger logger;
        private readonly Repository repository;

        /// <summary>
        /// UTC time captured at construction, not when the action item runs.
        /// </summary>
        private readonly DateTime dateTimeSession;

        internal GpDirSyncInitialWorkflowManager(GroupPolicySettings setting, string errorFileName, ILogger logger)
        {
            dateTimeSession = DateTime.UtcNow;
            this.setting = setting;
            this.errorFileName = errorFileName;
            this.logger = logger;
            // Short-term repository for this scope; its real-time directory holds the collector
            // settings.
            this.repository = RepositoryFactory.CreateStaRepository(setting.CommonSettings.AuditArchive, setting.ScopeSettings.Name,
                    setting.ScopeSettings.Id);
        }

        public IWorkflow CreateWorkflow()
        {
            Trace.TraceInformation("Group Policy workflow manager [begin]");

            var workflow = new Ellavan.Auditing.Workflow.Workflow(true);

            // The false flag and error file name configure the conveyor settings shared by the
            // conveyor factory.
            var conveyorSettingsManager = new ConveyorSettingsManager(this.errorFileName, false);

            var licenseManager = new LicenseManager(this.setting.AuditSystemSettings.Id);

            // The conveyor is not built here; its construction is handed to LazyHandler as a
            // delegate.
            Ellavan.ADA.Workflow.IChangeHandler conveyor = new LazyHandler(() => {
                return new InitialGroupPolicyConveyorFactory(this.setting, conveyorSettingsManager, this.logger, licenseManager).
                    GetConveyor();
            });

            workflow.AddWorkItem(new CollectorWorkItem(null, conveyor));
            // Added after the collector item. It loads the settings, updates them and saves them
            // back.
            workflow.AddWorkItem(new ActionWorkItem(() =>
            {
                var collectorSettingsManager = new CollectorSettingsManager(this.repository.RealTimeDirectory);
                var defaultSettings =  collectorSettingsManager.LoadCollectorSettings();
                Trace.TraceInformation(String.Format("___________ Setting the LastFullDataCollectionTime = {0} ___________", dateTimeSession));
                defaultSettings.LastFullDataCollectionTime = dateTimeSession;
                
                // TimeOfSnapshot changes only when shared AD snapshot information exists and its
                // time is not DateTime.MinValue; otherwise the loaded value is saved unchanged.
                if (Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation != null)
                {
                    if (Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot !=
                        DateTime.MinValue)
                    {
                        Trace.TraceInformation("  LastFullDataCollectionTime = TimeOfSnapshot = {0}",
                                               Singleton<SuperSettings>.Instance.SharedData.
                                                   ActiveDirectorySnapshotInformation.TimeOfSnapshot);
                        defaultSettings.TimeOfSnapshot = Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot;
                    }
                }
                collectorSettingsManager.SaveCollectorSettings(defaultSettings);
            }, null));

            Trace.TraceInformation("Group Policy workflow manager [end]");

            return workflow;
        }
    }
}
