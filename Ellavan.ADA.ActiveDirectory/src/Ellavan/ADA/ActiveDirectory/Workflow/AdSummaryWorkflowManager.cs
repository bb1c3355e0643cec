/*
 * Builds the workflow that one Active Directory summary collection runs for a scope. Work items
 * are added in this order: a snapshot step wrapped in automatic-audit handling, the change
 * collector, status reporting, retention, and a final step that saves the snapshot and collection
 * times into the collector settings. The lightweight-reporting setting decides whether a subtasks
 * status loader is shared by the change handler and the status step.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    public class AdSummaryWorkflowManager
    {
        private readonly ActiveDirectorySettings _settings;
        private readonly AdCollectorSettings _collectorSettings;
        private readonly Repository _repository;
        private readonly string _statusPath;
        private readonly ILogger _logger;
        private readonly DateTime _startCollectionTime;

        public AdSummaryWorkflowManager(ActiveDirectorySettings settings, 
            AdCollectorSettings collectorSettings, string statusPath, ILogger logger)
        {
            // Captured at construction, so the LastFullDataCollectionTime saved at the end of the
            // workflow records when this manager was created, not when the last step ran.
            _startCollectionTime = DateTime.UtcNow;
            _settings = settings;
            _collectorSettings = collectorSettings;
            _repository = RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings);
            _statusPath = statusPath;
            _logger = logger;
        }

        public Auditing.Workflow.Workflow CreateSummaryWorkflow()
        {
            var snapshotInformationManager = new SnapshotInformationManager(
                _repository.BaseDirectory, ADSnapshot.GetSnapshotFileExt(), SnapshotType.Summary, false);

            var workflow = new Auditing.Workflow.Workflow(true);

            workflow.AddWorkItem(new AutoAuditWorkItem(_settings.TaskInfo, _logger,
                                                       new SnapshotWorkItem(_settings, 
                                                       snapshotInformationManager)));

            // Stays null unless lightweight reporting collection is enabled. The same value goes
            // to both the handler factory and the status work item.
            ISubtasksStatusLoader subtasksStatusLoader = null;
            if (_collectorSettings.LightweightReportingCollection)
            {
                subtasksStatusLoader = AdSubtasksStatusLoaderFactory
                    .CreateLightweightReportingStatusLoader(_settings.ScopeSettings, _settings.AuditSystemCommonSettings.ContainerId);
            }

            var handlerFactory = new LicensedChangeHandlerFactory(_settings, subtasksStatusLoader, _logger);

            // The factory call is wrapped in a delegate, so no change handler is created while the
            // workflow is being built.
            var lazyHandler = new LazyHandler(() => handlerFactory.CreateChangeHandler());

            workflow.AddWorkItem(new CollectorWorkItem(null, lazyHandler));

            // The logger passed to the constructor must also implement ILoggerReader; otherwise
            // this cast throws InvalidCastException.
            var statusWorkItem = StatusActionFactory.CreateStatusWorkItem((ILoggerReader)_logger, _statusPath, _settings.ScopeSettings.Name, ChangeProviderType.ActiveDirectory, subtasksStatusLoader, true);
            workflow.AddWorkItem(statusWorkItem);

            var realTimeLogManager = new LogFilesRetentionManager(
                _repository.RealTimeChangesDirectory, UntranslatableRes.ServiceMessagesLogFileName,
                UntranslatableRes.ServiceMessagesLogFileNameSearchPattern, false);

            var retention = new ActiveDirectoryRetentionPolicy(_settings, _logger, realTimeLogManager);
            workflow.AddWorkItem(new ActionWorkItem(retention.PerformRetention, null));

            workflow.AddWorkItem(new ActionWorkItem(() =>
                {
                    var settingsManager = new CollectorSettingsManager(_repository.RealTimeDirectory);
                    var adCollectorSettings = settingsManager.LoadCollectorSettings();
                    // TimeOfSnapshot is updated only when the shared data holds snapshot
                    // information whose time is not DateTime.MinValue; otherwise the stored value
                    // is kept.
                    if (SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation != null)
                    {
                        if (SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot != DateTime.MinValue)
                        {
                            Trace.TraceInformation("Set time of snapshot: {0}", SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot);
                            adCollectorSettings.TimeOfSnapshot = SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot;
                        }
                    }

                    Trace.TraceInformation(string.Format("Set LastFullDataCollectionTime = {0}", _startCollectionTime));
                    adCollectorSettings.LastFullDataCollectionTime = _startCollectionTime;
                    settingsManager.SaveCollectorSettings(adCollectorSettings);
                }, null));

            return workflow;
        }
    }
}
