/*
 * Runs the first pass for a Group Policy scope. It runs an event collection workflow with summary
 * collector options, then requests Active Directory snapshot information. Only when that
 * information is non-null does it report the snapshot's error log, collect the Group Policy
 * snapshot and store the shared snapshot time in the data-collection settings. An exception while
 * getting the snapshot information is traced and logged, and the Group Policy snapshot step is
 * skipped.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.EventReader;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Reporting;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Services.EventCollectorQuery;
using Ellavan.ADA.Common.Services.EventCollectorQuery.OuputData;
using Ellavan.ADA.Common.Services.EventCollectorQuery.Parsers;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.SnapshotDataLayer.DBAbstraction;
using Ellavan.ADA.GroupPolicy.Snapshot;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using System;
using System.IO;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    internal class GroupPolicyInitialWorkItem : WorkItem
    {
        private readonly GroupPolicySettings _settings;
        private readonly ILogger _logger;
        private readonly SettingsManager<GroupPolicyDataCollectionSettings> _dataCollectionSettingsManager;
        private readonly SnapshotInformationManager _snapshotInformationManager;
        private readonly Repository _sessionRepository;

        public GroupPolicyInitialWorkItem(
            GroupPolicySettings settings,
            SettingsManager<GroupPolicyDataCollectionSettings> dataCollectionSettingsManager,
            SnapshotInformationManager informationManager,
            ILogger logger)
        {
            _settings = settings;
            _logger = logger;
            _dataCollectionSettingsManager = dataCollectionSettingsManager;
            _snapshotInformationManager = informationManager;
            // The session repository is built once here and is used only to find the real-time
            // directory that holds collector settings.
            _sessionRepository = RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings);
        }

        public override void Process()
        {
            var eventCollectorSettingsManager = new EventCollectorSettingsManager(
                _settings.CommonSettings.AuditArchive.ShortTermArchivePath,
                _settings.ScopeSettings.Name);
            // Event collector settings are read from the short-term archive path for this scope
            // and feed the summary collect options.
            var eventCollectorSettings = eventCollectorSettingsManager.GetSettings();

            var dcOptions = new GpDcOptionsContainer(
                EventCollectOptionsFactory.GetSummaryCollectorOptions(_settings.AuditSystemSettings, eventCollectorSettings),
                EventCollectReportingOptionsFactory.GetSummaryCollectorOptions());

            var workflowManager = new EventWorkflowManager(_settings, dcOptions, _logger, false, false);
            var workflow = workflowManager.CreateWorkflow();
            // The event workflow runs before any snapshot work, so the snapshot check below starts
            // only after Run returns.
            workflow.Run();

            // The collector always uses DataCollectionType.Group, and it is used only when the
            // check below succeeds.
            var collectorGp = new GpProviderSnapshotCollector(_settings.TaskInfo, _logger, DataCollectionType.Group);

            if (IsGroupPolicyWMIEnabledGpo())
            {
                collectorGp.CollectGroupPolicySnapshot(null);

                // The settings are reloaded, the time is set and then they are saved, so the
                // change is made on freshly loaded values.
                _dataCollectionSettingsManager.Load();
                _dataCollectionSettingsManager.Settings.SnapshotSettings.TimeOfSnapshot = Singleton<SuperSettings>.Instance.SharedData.GroupPolicySnapshotInformation.TimeOfSnapshot;
                _dataCollectionSettingsManager.Save();
            }
        }

        /// <summary>
        /// Returns true only when snapshot information is non-null, and reports its error log
        /// first. Any exception from collecting or reporting is traced and logged, and the method
        /// then returns false.
        /// </summary>
        private bool IsGroupPolicyWMIEnabledGpo()
        {
            try
            {
                var information = CollectGroupPolicySnapshotInformation();

                if (information != null)
                {
                    AddContentFromError(
                        information.ErrorLogName, _settings.TaskInfo.DomainName);

                    return true;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Unable to define GroupPolicyWMIEnabled GPO. Exception: {0}", ex);
                AddLogRecordsWithSupport(string.Format(EllavanLoggingRecords.ErrorAddInformationSupport, ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Loads the collector settings and collects Active Directory snapshot information. It then
        /// copies the shared Active Directory snapshot time into the collector settings. Nothing is
        /// saved when the shared information is null or its time is DateTime.MinValue, and the
        /// collected information is returned in every case.
        /// </summary>
        private ISnapshotInformation CollectGroupPolicySnapshotInformation()
        {
            var collectorSettingsManager = new CollectorSettingsManager(_sessionRepository.RealTimeDirectory);
            var collectorSettings = collectorSettingsManager.LoadCollectorSettings();

            var information = ProviderSnapshotCollector.CollectActiveDirectorySnapshot(_settings.TaskInfo, _snapshotInformationManager);

            if (Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation != null)
            {
                if (Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot != DateTime.MinValue)
                {
                    collectorSettings.TimeOfSnapshot = Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot;
                    collectorSettingsManager.SaveCollectorSettings(collectorSettings);
                }
            }

            return information;
        }

        /// <summary>
        /// A missing file is skipped silently. Otherwise each line is traced and logged as its own
        /// Error record, so a three-line log yields three records.
        /// </summary>
        private void AddContentFromError(string errorFile, string domainName)
        {
            if (!File.Exists(errorFile))
                return;
            var content = new FileBasedCollection(errorFile);
            string currentContent = "";
            foreach (string line in content)
            {
                currentContent = line;
                System.Diagnostics.Trace.TraceInformation("Open file: {0}\r\nStopped on {1}.\r\nDoes not affect event tracking.", errorFile, currentContent, domainName);
                AddLogRecordsWithSupport(string.Format(EllavanLoggingRecords.ErrorAddInformation, currentContent));
            }
        }

        /// <summary>
        /// Each record carries the domain name, Error status and the Group Policy provider type.
        /// Exceptions from the logger are not caught here.
        /// </summary>
        private void AddLogRecordsWithSupport(string dataMessage)
        {
            _logger.LogRecord(new ServiceRecord(
                dataMessage,
                _settings.TaskInfo.DomainName,
                Status.Error,
                ChangeProviderType.GroupPolicy.ToString()));
        }
    }
}
