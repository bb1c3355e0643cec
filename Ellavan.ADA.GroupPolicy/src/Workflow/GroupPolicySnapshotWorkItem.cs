/*
 * Collects Active Directory snapshot information. When that information is found, it reports the
 * lines of its error log, runs an event workflow that writes timestamps for that snapshot, and
 * then collects the Group Policy snapshot. When no information is found, or the event workflow
 * fails, the shared cancellation token source is cancelled. The two steps sit in separate try
 * blocks, so a collection failure leaves information null and leads to cancellation instead of
 * ending Process.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Dtos;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.EventReader;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.Reporting;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Resources;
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
    internal class GroupPolicySnapshotWorkItem : WorkItem
    {
        private readonly GpProviderSnapshotCollector _snapshotCollector;
        private readonly GroupPolicySettings _settings;

        private readonly SnapshotInformationManager _snapshotInformationManager;
        private readonly DateTime _dateTimeUtc;
        private readonly GpCollectorSettings _gpCollectorSetting;
        private readonly ILogger _logger;
        /// <summary>
        /// This source is passed on to the event workflow, and this item cancels it when there is
        /// no snapshot information or when the workflow throws.
        /// </summary>
        private readonly Ellavan.Common.Services.Threading.CancellationTokenSource _cancellationTokenSource;

        public GroupPolicySnapshotWorkItem(
            GroupPolicySettings settings,
            SnapshotInformationManager snapshotInformationManager,
            GpCollectorSettings gpCollectorSetting,
            ILogger logger,
            Ellavan.Common.Services.Threading.CancellationTokenSource cancellationTokenSource,
            DataCollectionType dataCollectionType
            )
        {
            // The Group Policy collector is created up front with the data collection type given
            // to the constructor.
            _snapshotCollector = new GpProviderSnapshotCollector(settings.TaskInfo, logger, dataCollectionType);
            _settings = settings;
            _snapshotInformationManager = snapshotInformationManager;
            _gpCollectorSetting = gpCollectorSetting;
            _cancellationTokenSource = cancellationTokenSource;
            _logger = logger;
        }

        public override void Process()
        {
            ISnapshotInformation information = null;
            try
            {
                // The overload is chosen by the global DataCollectionSettings, not by the
                // constructor's dataCollectionType. Any type other than Group passes the snapshot
                // information manager, and Group uses the overload without it.
                information = Singleton<SuperSettings>.Instance.DataCollectionSettings.DataCollectionType != DataCollectionType.Group? 
                    ProviderSnapshotCollector.CollectActiveDirectorySnapshot(_settings.TaskInfo, _snapshotInformationManager):
                    ProviderSnapshotCollector.CollectActiveDirectorySnapshot(_settings.TaskInfo);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Unable to define GroupPolicyWMIEnabled GPO. Exception: {0}", ex);
                AddLogRecordsWithSupport(string.Format(EllavanLoggingRecords.ErrorAddInformationSupport, ex.Message));
            }

            try
            {
                if (information != null)
                {
                    // Error log lines are reported before the event workflow runs, and the
                    // snapshot name then selects the timestamp file.
                    AddContentFromError(
                        information.ErrorLogName, _settings.TaskInfo.DomainName);

                    BuildReportingSettingsFromEvents(information.Name);
                }
                else
                {
                    System.Diagnostics.Trace.TraceInformation("No filters detected");
                    // The null-conditional call lets this branch run when no token source was
                    // supplied.
                    _cancellationTokenSource?.Cancel();
                }
            }
            catch (Exception ex)
            {
                // Exceptions that BuildReportingSettingsFromEvents rethrows after it has cancelled
                // are traced and logged here instead of leaving Process.
                System.Diagnostics.Trace.TraceError("Unable to BuildReportingSettingsFromEvents. Exception: {0}", ex);
                AddLogRecordsWithSupport(string.Format(EllavanLoggingRecords.ErrorAddInformationSupport, ex.Message));
            }
        }

        /// <summary>
        /// Returns quietly when the file is absent. Otherwise each line becomes one Error record,
        /// and any exception while reading is traced and swallowed.
        /// </summary>
        private void AddContentFromError(string errorFile, string domainName)
        {
            if (!File.Exists(errorFile))
            {
                return;
            }

            try
            {
                var content = new FileBasedCollection(errorFile);
                string currentContent = "";

                foreach (string line in content)
                {
                    currentContent = line;
                    System.Diagnostics.Trace.TraceInformation("Open file: {0}\r\nStopped on {1}.\r\nDoes not affect event tracking.", errorFile, currentContent, domainName);
                    AddLogRecordsWithSupport(string.Format(EllavanLoggingRecords.ErrorAddInformation, currentContent));
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Should not code reach here", ex);
            }
        }

        /// <summary>
        /// Logger failures are traced and swallowed, so they do not reach the caller.
        /// </summary>
        private void AddLogRecordsWithSupport(string dataMessage)
        {
            try
            {
                _logger.LogRecord(new ServiceRecord(
                    dataMessage,
                    _settings.TaskInfo.DomainName,
                    Status.Error,
                    ChangeProviderType.GroupPolicy.ToString()));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Should not code reach here", ex);
            }
        }

        /// <summary>
        /// Builds summary collect options with timestamps on and written to the snapshot's
        /// timestamp file, AAL collection off and no skipping. It then runs an event workflow that
        /// also gets the continuous-analysis setting and the token source. If that part throws, the
        /// token source is cancelled and the exception rethrown, so the Group Policy snapshot is
        /// collected only after the workflow returns normally.
        /// </summary>
        private void BuildReportingSettingsFromEvents(string gpoStorageName)
        {
            try
            {
                var settings = new EventCollectorSettingsManager(
                    _settings.CommonSettings.AuditArchive.ShortTermArchivePath,
                    _settings.ScopeSettings.Name).GetSettings();

                var dcOptions = new DcOptionsContainer(
                    EventCollectOptionsFactory.GetSummaryCollectorOptions(_settings.AuditSystemSettings, settings),
                    EventCollectReportingOptionsFactory.GetSummaryCollectorOptions(),
                    SkipOption.None);
                dcOptions.CollectOptions.CollectTimestamps = true;
                dcOptions.CollectOptions.TimestampFileName = ADSnapshot.GetTimeStampFile(gpoStorageName);
                dcOptions.CollectOptions.CollectAAL = false;

                var workflowManager = new EventWorkflowManager(_settings, dcOptions, _logger, false,
                                            _gpCollectorSetting.EventsAnalyzeContinuous, _cancellationTokenSource);
                var workflow = workflowManager.CreateWorkflow();
                workflow.Run();
            }
            catch (Exception)
            {
                _cancellationTokenSource.Cancel();
                throw;
            }

            _snapshotCollector.CollectGroupPolicySnapshot(null);
        }

    }
}
