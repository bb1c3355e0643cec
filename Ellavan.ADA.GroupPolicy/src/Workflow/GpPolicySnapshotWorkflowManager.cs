/*
 * Builds a two-step workflow for one group policy scope. The first step collects the group policy
 * snapshot that matches the time recorded in the collector settings. The second step writes the
 * scope's status from the records read back through the logger. The constructor opens the scope's
 * repository, a group policy data collection settings manager and a persistent logger manager at
 * the start. The collect step uses the repository's directories and then saves the new snapshot
 * time through the settings manager. The logger must also implement ILoggerReader, because
 * CreateWorkflow casts it to that interface.
 */
using System;
using Ellavan.Auditing.Workflow;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.GroupPolicy.Snapshot;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    using System.Diagnostics;
    using ADA.Common.Settings;

    public class GpPolicySnapshotWorkflowManager
    {
        private readonly GroupPolicySettings _settings;
        private readonly string _statusPath;
        private readonly ILogger _logger;
        /// <summary>
        /// Loaded and saved in CollectSnapshot, only after a matching snapshot has been collected.
        /// </summary>
        private SettingsManager<GroupPolicyDataCollectionSettings> groupPolicyDataCollectionSettingsManager;
        private readonly Repository _repository;
        private readonly ILoggerManager persistentLoggerManager;
        private readonly DataCollectionType dataCollectionType;

        public GpPolicySnapshotWorkflowManager( GroupPolicySettings settings, string statusPath, ILogger logger, DataCollectionType dataCollectionType)
        {
            _settings = settings;
            _statusPath = statusPath;
            _logger = logger;
            this.dataCollectionType = dataCollectionType;

            groupPolicyDataCollectionSettingsManager = new GroupPolicyDataCollectionSettingsHelper().CreateSettingsManager( settings.CommonSettings.AuditArchive, settings.ScopeSettings );

            _repository = RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings);

            persistentLoggerManager = new LegacyLoggerManager(settings.TaskInfo.Repository.RealTimeChangesDirectory, UntranslatableRes.ServiceMessagesLogFileNameGroupPolicy);
        }

        /// <summary>
        /// Collects the group policy snapshot for the last AD snapshot time the collector
        /// recorded, then writes the scope's status from the records logged into the status path.
        /// </summary>
        public IWorkflow CreateWorkflow()
        {
            var workflow = new Ellavan.Auditing.Workflow.Workflow(true);
            workflow.AddWorkItem(CreateCollectWorkItem());
            // The cast is evaluated here, when the workflow is built. A logger without
            // ILoggerReader therefore fails before any collection runs.
            workflow.AddWorkItem(Ellavan.ADA.Workflow.Common.StatusActionFactory.CreateStatusWorkItem(
                (ILoggerReader)_logger, _statusPath, _settings.ScopeSettings.Name, ChangeProviderType.GroupPolicy));
            return workflow;
        }

        private IWorkItem CreateCollectWorkItem()
        {
            // Wraps CollectSnapshot so that it runs as the workflow's first item.
            var result = new ActionWorkItem(CollectSnapshot, null);
            return result;
        }

        private void CollectSnapshot()
        {
            CollectorSettingsManager collectorSettingsManager = new CollectorSettingsManager(_repository.RealTimeDirectory);
            CollectorSettings collectorSettings = collectorSettingsManager.LoadCollectorSettings();
            DateTime resolvedSnapshotTime = collectorSettings.TimeOfSnapshot;
            // An unset time equals DateTime.MinValue and means no snapshot was recorded. The
            // method traces an error and returns normally, without throwing. It collects nothing
            // and leaves the data collection settings untouched.
            if (resolvedSnapshotTime == DateTime.MinValue)
            {
                Trace.TraceError("No Group Policy snapshot exists at the Store ");
                return;
            }
            // Looks up snapshot information under the Snapshot_GroupPolicy name in the scope's
            // base directory, using the recorded time.
            SnapshotInformationManager snapshotInformationManager = new SnapshotInformationManager(_repository.BaseDirectory, "Snapshot_GroupPolicy", SnapshotType.Native, true);
            SnapshotInformation snapshot = snapshotInformationManager.Find(resolvedSnapshotTime);
            // If no snapshot matches the time, nothing is collected, the settings are not changed
            // and no error is traced.
            if (snapshot != null)
            {
                var groupPolicyDataCollector = new GpProviderSnapshotCollector(_settings.TaskInfo, _logger, dataCollectionType);
                groupPolicyDataCollector.CollectGroupPolicySnapshot(snapshot);
                // Reloading just before the change means the Save below writes the latest stored
                // settings with only the snapshot time replaced.
                groupPolicyDataCollectionSettingsManager.Load();
                // The saved time is read from SuperSettings shared data, not from
                // resolvedSnapshotTime, so the two values can differ.
                groupPolicyDataCollectionSettingsManager.Settings.SnapshotSettings.TimeOfSnapshot =
                    SuperSettings.Instance.SharedData.GroupPolicySnapshotInformation.TimeOfSnapshot;
                groupPolicyDataCollectionSettingsManager.Save();
            }
        }
    }
}
