/*
 * Assembles the group policy summary workflow as an ordered chain of work items: an auto-audited
 * Active Directory snapshot, a collector whose conveyor is created lazily, license processing,
 * status reporting, retention of log files, and a final step that saves snapshot and collection
 * times to the collector settings. The repository rooted at the audit archive supplies the
 * directories for the snapshot, log retention and collector settings. The optional status loader
 * is shared by the conveyor factory and the status item. The timestamp captured when this object
 * is created is the value every workflow it builds writes as the last full data collection time.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.GroupPolicyReportingLibrary;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.ActiveDirectory;

namespace Ellavan.ADA.GroupPolicy.Workflow {

    public class GpSummaryWorkflowManager {

        private readonly GroupPolicySettings settings;

        private readonly AdCollectorSettings collectorSettings;
        private readonly Repository staRepository;

        private readonly string statusPath;

        private readonly ILogger logger;

        /// <summary>
        /// start time of the first generation
        /// </summary>
        private readonly DateTime firstTimeOfCollectingAllData;


        public GpSummaryWorkflowManager(GroupPolicySettings settings, AdCollectorSettings collectorSettings,
            string statusPath, ILogger logger) {

            // Taken once, in UTC, when the manager is constructed, not when the workflow runs, so
            // calling CreateSummaryWorkflow again on this instance reuses the same time.
            this.firstTimeOfCollectingAllData = DateTime.UtcNow;

            this.settings = settings;
            this.collectorSettings = collectorSettings;
            this.staRepository = RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings);
            this.statusPath = statusPath;
            this.logger = logger;
        }

        public Ellavan.Auditing.Workflow.Workflow CreateSummaryWorkflow() {

            SnapshotInformationManager snapshotInformationManager = null;

            var workflow = new Ellavan.Auditing.Workflow.Workflow(true);

            // Snapshot files are looked up under the repository base directory using the AD
            // snapshot file extension.
            snapshotInformationManager = new SnapshotInformationManager(this.staRepository.BaseDirectory, ADSnapshot.GetSnapshotFileExt(), SnapshotType.GroupPolicy, false);
            workflow.AddWorkItem(new AutoAuditWorkItem(this.settings.TaskInfo, this.logger, new ActiveDirectorySnapshotWorkItem(this.settings, snapshotInformationManager)));


            ISubtasksStatusLoader statusLoader = null;
            // When lightweight reporting collection is off, the loader stays null, and that null
            // is passed to both the conveyor factory and the status work item.
            if (this.collectorSettings.LightweightReportingCollection)
                statusLoader = GpSubtasksStatusLoaderFactory.CreateLightweightReportingStatusLoader(this.settings.ScopeSettings, settings.AuditSystemCommonSettings.ContainerId);

            var conveyorsFactory = new GpSummaryConveyorFactory(this.settings, statusLoader, this.logger);

            // The conveyor is built only when this lambda is invoked, not while the workflow is
            // being assembled.
            var lazyfiedMaker = new LazyHandler(() => conveyorsFactory.GetConveyor());

            workflow.AddWorkItem(new CollectorWorkItem(null, lazyfiedMaker));

            // This action uses ILicenseHandler (in Changes!) which will be inited only in the previous step of workflow.
            workflow.AddWorkItem(new ActionWorkItem(() => {
                var scopeName = settings.ScopeSettings.Name;
                var id = new Guid(LicenseIDs.SummaryReportGpo);
                new LicenseHandler(scopeName, id, this.settings.ScopeSettings.Id).Process(null);
            }));

            // The logger given to the constructor must also implement ILoggerReader, otherwise
            // this cast throws InvalidCastException while the workflow is being built.
            var statusWorkItem = StatusActionFactory.CreateStatusWorkItem((ILoggerReader)this.logger, this.statusPath, this.settings.ScopeSettings.Name, ChangeProviderType.GroupPolicy, statusLoader, true);
            workflow.AddWorkItem(statusWorkItem);

            var logService = new LogFilesRetentionManager(
                this.staRepository.RealTimeChangesDirectory,
                UntranslatableRes.ServiceMessagesLogFileName,
                UntranslatableRes.ServiceMessagesLogFileNameSearchPattern, false);

            // Retention gets its own repository instance, created from the same archive and scope
            // settings as staRepository.
            var retention = new GroupPolicyRetentionPolicy(this.settings, this.logger, logService, RepositoryFactory.CreateStaRepository(this.settings.CommonSettings.AuditArchive, this.settings.ScopeSettings));

            workflow.AddWorkItem(new ActionWorkItem(retention.PerformRetention));
            
            workflow.AddWorkItem(new ActionWorkItem(() => {
                CollectorSettingsManager collectorSettingsManager = new CollectorSettingsManager(staRepository.RealTimeDirectory);
                // This local CollectorSettings, read from the real-time directory, hides the
                // AdCollectorSettings field of the same name inside the lambda.
                CollectorSettings collectorSettings = collectorSettingsManager.LoadCollectorSettings();

                if (SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation != null) {
                    // MinValue is treated as no snapshot time, so in that case, or when no
                    // snapshot information is shared, the previously saved TimeOfSnapshot is kept.
                    if (SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot != DateTime.MinValue) {
                        Trace.TraceInformation("Set TimeOfSnapshot = {0}", SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot);
                        collectorSettings.TimeOfSnapshot = SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot;
                    }
                }
                Trace.TraceInformation(string.Format("Set LastFullDataCollectionTime = {0}", firstTimeOfCollectingAllData));
                // Saving happens only after both fields are set, so a single write persists the
                // snapshot time and the manager's construction time.
                collectorSettings.LastFullDataCollectionTime = firstTimeOfCollectingAllData;
                collectorSettingsManager.SaveCollectorSettings(collectorSettings);
            }));
            
            return workflow;
        }
    }
}
