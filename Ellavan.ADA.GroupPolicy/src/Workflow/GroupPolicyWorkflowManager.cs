/*
 * Builds the workflows that collect group policy changes for one scope: an initial workflow for
 * the first collection and a summary workflow for each scheduled one. The constructor sets up
 * everything they share: the settings, a conveyor settings manager for the task, a license
 * manager, a logger combining a service log file with the caller's logger, and collector settings
 * loaded once from the short-term archive. The builders create new work items on each call. The
 * conveyor that receives changes comes from CreateConveyor, which passes the choice between
 * license paths to InitialGroupPolicyConveyorFactory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.GroupPolicy.ChangeProviders;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Services.EllavanLogging.LoggerService.Client;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Common.Services.Threading;
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    internal class GroupPolicyWorkflowManager
    {
        private GroupPolicySettings _settings;
        /// <summary>
        /// Built for this task id and handed to the conveyor factory each time a conveyor is
        /// created.
        /// </summary>
        private IConveyorSettingsCreator _conveyor;
        private readonly ILoggerManager _loggerManager;
        private readonly ILogger _logger;
        private readonly LicenseManager _licenseManager;
        /// <summary>
        /// Read once in the constructor, so the EventsAnalyzeContinuous choice in
        /// CreateDataCollectionWorkItem uses the values loaded at construction.
        /// </summary>
        private readonly GpCollectorSettings _additionalSettings;

        public GroupPolicyWorkflowManager(GroupPolicySettings settings, ILogger logger, string taskId, bool isNormallySignedTaskManually = false)
        {
            _settings = settings;
            _conveyor = new ConveyorSettingsManager(taskId, isNormallySignedTaskManually);
            _licenseManager = new LicenseManager(settings.AuditSystemSettings.Id);
            _loggerManager = new LegacyLoggerManager(settings.TaskInfo.Repository.RealTimeChangesDirectory,
                UntranslatableRes.ServiceMessagesLogFileNameGroupPolicy);
            // Wraps the log file logger for the real-time changes directory and the logger passed
            // in, and every work item here is given this wrapper.
            _logger = new CompositeLoger(_loggerManager.GetLogger(), logger);

            var gpcSettingsManager = new GpCollectorSettingsManager(settings.CommonSettings.AuditArchive.ShortTermArchivePath,
                settings.ScopeSettings.Name);
            _additionalSettings = gpcSettingsManager.GetSettings();
        }

        /// <summary>
        /// Returns a continuous async work item when EventsAnalyzeContinuous is set, otherwise a
        /// one-shot batch collector; both share the same event processor and subject handler.
        /// </summary>
        /// <summary>
        /// The first collection of a scope: the initial work item collects the events and the
        /// first group policy snapshot and records its time, then the newest AD event files are
        /// noted for the next collection.
        /// </summary>
        public IWorkflow CreateInitialWorkflow()
        {
            var workflow = new Ellavan.Auditing.Workflow.Workflow(true);
            // One manager instance goes to both work items, so the save step reads
            // SnapshotSettings.TimeOfSnapshot through the same settings object that the initial
            // work item was given.
            var dataCollectionSettingsManager = new GroupPolicyDataCollectionSettingsHelper().CreateSettingsManager(
                _settings.CommonSettings.AuditArchive, _settings.ScopeSettings);
            workflow.AddWorkItem(new GroupPolicyInitialWorkItem(_settings, dataCollectionSettingsManager, CreateSnapshotInformationManager(), _logger));
            // Added after the initial work item, so the event file bookkeeping comes last in this
            // workflow.
            workflow.AddWorkItem(new ActionWorkItem(() => SaveLastProcessedAdEvtFiles(dataCollectionSettingsManager)));
            return workflow;
        }

        /// <summary>
        /// A scheduled collection: the snapshot work item takes the new snapshot (and cancels the
        /// rest when it has none), then the changes between the last two snapshots are collected
        /// and handed to the conveyor, built only when the collection runs.
        /// </summary>
        public IWorkflow CreateSummaryWorkflow()
        {
            var workflow = new Ellavan.Auditing.Workflow.Workflow(true);
            // The snapshot work item gets the source and the collection work item gets only its
            // token, so the snapshot side is the one that can cancel.
            var cancellationTokenSource = new CancellationTokenSource();
            workflow.AddWorkItem(new GroupPolicySnapshotWorkItem(_settings, CreateSnapshotInformationManager(), _additionalSettings, _logger,
                cancellationTokenSource, DataCollectionType.Group));
            // This single provider over the repository base directory is shared by the event
            // processor factory, the change provider builder and whichever changes provider is
            // chosen.
            var snapshotInfoProvider = new DataCollectionSnapshotInfoProvider(_settings.TaskInfo.Repository.BaseDirectory);
            workflow.AddWorkItem(CreateDataCollectionWorkItem(snapshotInfoProvider, new LazyHandler(CreateConveyor), cancellationTokenSource.Token));
            return workflow;
        }

        private SnapshotInformationManager CreateSnapshotInformationManager()
        {
            // Called once per workflow, so each workflow gets its own manager for the group policy
            // snapshot directory extension under the repository base directory.
            return new SnapshotInformationManager(_settings.TaskInfo.Repository.BaseDirectory,
                ADSnaps_Shared_functions.GPSnapshot_GetSnapshotDirExt(), SnapshotType.GroupPolicy, false);
        }

        private IWorkItem CreateDataCollectionWorkItem(ISnapshotInfoProvider snapshotInfoProvider, LazyHandler lazyHandler, ICancellationToken cancellationToken)
        {
            // Subjects are handled only when Logon auditing is on; otherwise the disabled handler
            // is used.
            ISubjectsHandler subjectHandler = new DisabledSubjectsHandler();
            if (_settings.AuditSystemSettings.Logon)
            {
                subjectHandler = new SubjectsLogonHandler(_settings.TaskInfo.Repository);
            }
            // Runs when the event processor finds no changes. ReadEventLogForCaptureLogonEvent
            // checks Logon itself, so with Logon off the callback does nothing.
            Action onNoChanges = ReadEventLogForCaptureLogonEvent;
            var eventProcessor = new SummaryProviderEventProcessor(
                new GpSummaryEventProcessorsFactory(_settings.TaskInfo, snapshotInfoProvider),
                _logger, _settings.ScopeSettings.Name,
                onNoChanges);

            var changeProvider = Ellavan.ADA.Workflow.NativeChangeProviders.SnapshotChangeProviderBuilder.BuildSnapshotChangeProvider(
                _settings.AuditSystemSettings.Id, _settings.TaskInfo, snapshotInfoProvider, _settings, null);

            // Only the async collector receives the cancellation token; the CollectorWorkItem path
            // is built without it.
            if (_additionalSettings.EventsAnalyzeContinuous)
                return new DataCollectionWorkItemAsync(new ChangeCollectorAsync<GPChanges>(
                    new GroupPolicyBulkChangesProvider(_settings.TaskInfo,
                            changeProvider,
                            snapshotInfoProvider, subjectHandler, _logger),
                    eventProcessor, _additionalSettings, cancellationToken), lazyHandler);

            return new CollectorWorkItem(new ProviderChangeCollector(
                    new GroupPolicyChangesProviderEnterprise(
                        _settings.TaskInfo, changeProvider,
                        snapshotInfoProvider, subjectHandler, _logger),
                    eventProcessor), lazyHandler);
        }

        private IChangeHandler CreateConveyor()
        {
            return (new InitialGroupPolicyConveyorFactory(
                _settings,
                _conveyor,
                _logger,
                _licenseManager)).GetConveyor();
        }

        private void ReadEventLogForCaptureLogonEvent()
        {
            if (_settings.AuditSystemSettings.Logon)
            {
                var path = _settings.TaskInfo.Repository.ShortTermArchivePath;
                new EventLogLogonProcessor(path, _settings.TaskInfo.DomainName, _logger).Process();
            }
        }

        private void SaveLastProcessedAdEvtFiles(SettingsManager<GroupPolicyDataCollectionSettings> taskSettingsManager)
        {
            // The two try blocks are independent, so if this save fails and is traced, the event
            // file bookkeeping below still runs.
            try
            {
                taskSettingsManager.Save();
            }
            catch (Exception e)
            {
                Trace.TraceError("Failed to save task's settings with LastProcessedTimeCreated field set; "
                + "settings save error: {0}", e);
            }
            try
            {
                // Collector settings live in the real-time directory of the repository built for
                // this archive and scope.
                var productRepository = Ellavan.ADA.Common.Repository.RepositoryFactory.CreateStaRepository(
                    _settings.CommonSettings.AuditArchive, _settings.ScopeSettings);
                var settingsManager = new CollectorSettingsManager(productRepository.RealTimeDirectory);
                var additionalSettings = settingsManager.LoadCollectorSettings();

                additionalSettings.LastFullDataCollectionTime = DateTime.UtcNow;
                // Copies the snapshot time from the task settings so the next collection starts
                // from the same point.
                additionalSettings.TimeOfSnapshot = taskSettingsManager.Settings.SnapshotSettings.TimeOfSnapshot;

                // Only event files that the filter places from TimeOfSnapshot onward are
                // considered, with no upper bound.
                var adEvtFileFilter = new TimeRangeEventFileFilter(taskSettingsManager.Settings.SnapshotSettings.TimeOfSnapshot, DateTime.MaxValue);
                // Keys ignore case, so files from "DC1" and "dc1" compete for the same slot.
                var newestAdevtFiles = new Dictionary<string, EllaVanEventFile>(StringComparer.OrdinalIgnoreCase);
                foreach (var adevtPath in
                    EventFileRepositoryReader.GetEventLogFiles(productRepository.BaseDirectory, adEvtFileFilter))
                {
                    var fileInfo = new EllaVanEventFile(adevtPath);
                    EllaVanEventFile currentFilesStatus;
                    // Keeps one file per computer: the first one seen, replaced only by a file
                    // with a later StartDT. With StartDT 09:00 then 10:00, the 10:00 file is
                    // kept.
                    if (!newestAdevtFiles.TryGetValue(fileInfo.ComputerName, out currentFilesStatus))
                    {
                        newestAdevtFiles.Add(fileInfo.ComputerName, fileInfo);
                        continue;
                    }
                    if (currentFilesStatus.StartDT >= fileInfo.StartDT)
                        continue;
                    newestAdevtFiles[currentFilesStatus.ComputerName] = fileInfo;
                }
                // Clears the stored list instead of merging into it, so a computer with no event
                // file since the snapshot drops out of the saved list.
                additionalSettings.LastSavedAdevtFiles.Clear();
                foreach (var file in newestAdevtFiles.Values)
                {
                    // Each server entry holds exactly one file, the newest one kept for that
                    // computer.
                    var fileByServer = new EllaVanFileByServer(file.ComputerName);
                    fileByServer.files.Add(file);

                    additionalSettings.LastSavedAdevtFiles.Add(fileByServer);
                }
                // If anything in this block throws before this call, no collector settings are
                // written; the failure is only traced and the workflow goes on.
                settingsManager.SaveCollectorSettings(additionalSettings);
            }
            catch (Exception)
            {
                Trace.TraceError("Failed to save LastProcessedAdEvtFiles field");
            }
        }
    }
}
