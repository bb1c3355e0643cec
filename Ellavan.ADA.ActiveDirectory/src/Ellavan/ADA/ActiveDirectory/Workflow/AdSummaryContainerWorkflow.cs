/*
 * Drives the Active Directory summary stage of a monitoring plan: the base class runs one summary
 * component per scope item, and the overrides here hook into that run. Before the components are
 * created, it loads the last collected snapshots and, unless the edition is freeware, creates a
 * long-term archive manager bound to the session time. After each component, it archives that
 * scope's last snapshot and writes the session time into the scope's collector settings. After all
 * components, it writes session metadata, builds and runs the summary report unless an initial
 * report is still pending, signals busy scopes to reread their sources, uploads state-in-time data
 * and synchronizes site configuration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.ActiveDirectory.DBReporting;
using Ellavan.ADA.AuditDataModel.Reporting;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Repository.Reporting;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.NodeHelpers;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.DirSyncMatcher.Workflow;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.ConfigurationLoading;
using Ellavan.Auditing.Workflow.InitialCompletionServices;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    public class AdSummaryContainerWorkflow : AdContainerSynchronizedWorkflow
    {
        public const string InstanceId = "AdSummaryContainerWorkflow_84BCE143-98CD-447E-AF30-63AC793D3865";

        /// <summary>
        /// Null for freeware editions. Every archive step below checks for null, so in that case no
        /// snapshots or session metadata are archived.
        /// </summary>
        private AdLongTermArchiveManager _retentionManager;
        
        private readonly TimeSpan _waitTimeout;
        private DateTime _session;
        private readonly DataCollectionType _dataCollectionType;
        /// <summary>
        /// Holds the scope items whose last snapshot was archived in OnComponentExecuted. Only
        /// these items get session metadata in OnComponentsExecuted.
        /// </summary>
        private readonly List<ScopeCommonSettings> _processedScopeItems = new List<ScopeCommonSettings>();

        public AdSummaryContainerWorkflow(Guid containerId, string subsystem, TimeSpan waitTimeout, 
            DataCollectionType dataCollectionType)
            : base(
            containerId,
            ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid,
            subsystem,
            RepositoryHelper.ConstructStatusDirectoryPath(containerId, ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid),
            waitTimeout,
            new SummaryExecutionSyncPolicy(InstanceId, containerId))
        {
            _waitTimeout = waitTimeout;
            _dataCollectionType = dataCollectionType;
        }

        /// <summary>
        /// Reports the run as Failed through a license summary handler rooted at the audit
        /// archive's STA path, then writes a warning record to the event log.
        /// </summary>
        protected override void OnLicenseExpired()
        {
            var reportFolder = RepositoryHelper.ConstructStaPath(CommonContainerConfiguration.CommonSettings.AuditArchive);
            
            var summaryHandlerCreator = new AdSummaryHandlerCreator();
            
            summaryHandlerCreator.CreateLicenseSummaryHandler(
                CommonContainerConfiguration.AuditSystemSettings,
                CollectionState.Failed,
                reportFolder).Process(null);

            EventLogger.LogRecord(new ServiceRecord(GetLicenseExpiredMessage(), null, Status.Warning, 
                (ChangeProviderType.ActiveDirectory).ToString()));
        }

        protected DateTime Session
        {
            // The value is set on the first read and then reused, so every scope item's collector
            // settings and the session metadata share one UTC start time. default(DateTime) marks
            // the not-yet-set state.
            get{
                if (_session == default(DateTime))
                {
                    _session = DateTime.UtcNow;
                }

                return _session;
            }
        }

        private bool? _needInitial;
        public bool NeedInitial
        {
            get
            {
                // Computed once per instance from the archive's initial-completion state and then
                // cached, so later reads do not check the archive again.
                if (_needInitial.HasValue == false)
                {
                    var manager = new ArchiveInitialCompletionManager(CommonContainerConfiguration.CommonSettings);
                    _needInitial = ContainerInitialReportHelper.IsNeedInitial(manager, CommonContainerConfiguration);
                    Trace.TraceInformation("NeedInitial: {0}", _needInitial);
                }
                return _needInitial.GetValueOrDefault();
            }
        }
        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            return AdWorkflowComponentsFactory.GetSummaryWorkflowComponent(scopeItem, CommonContainerConfiguration,
                _waitTimeout, _dataCollectionType, false);
        }

        protected override void OnComponentsCreating()
        {
            // Runs before the components are created, so the retention manager receives the
            // snapshots collected before this run. Reading Session here also fixes the session
            // start time.
            var snapshotInformations = GetLastCollectedAdSnapshots();
            _retentionManager = IsFreeware ? null : new AdLongTermArchiveManager(CommonContainerConfiguration, snapshotInformations, Session);
        }

        /// <summary>
        /// If the repository lookup fails, the error is logged and an empty dictionary is returned,
        /// so component creation still goes ahead.
        /// </summary>
        private Dictionary<string, SnapshotInformation> GetLastCollectedAdSnapshots()
        {
            var snapshotInformations = new Dictionary<string, SnapshotInformation>();
            try
            {
                snapshotInformations = SnapshotRepositoryHelper.GetLastCollectedAdSnapshots(
                    CommonContainerConfiguration.ScopeCommonSettings, CommonContainerConfiguration.CommonSettings.AuditArchive);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                LogWarning("Can NOT get collected AD files" + ex.Message, null);
            }
            return snapshotInformations;
        }

        protected override void OnComponentExecuted(ScopeItemWorkflowExecutionResult result)
        {
            CollectorSettings adCollectorSettings = null;
            try
            {
                // A scope item is remembered only when its snapshot was actually archived; a false
                // return leaves it out of the session-metadata pass.
                if (_retentionManager != null && _retentionManager.ArchiveLastSnapshot(result.ScopeItem))
                {
                    _processedScopeItems.Add(result.ScopeItem);
                }
                var settingsManager = new CollectorSettingsManager(
                    RepositoryFactory.CreateStaRepository(
                    CommonContainerConfiguration.CommonSettings.AuditArchive, result.ScopeItem).RealTimeDirectory);

                // Every scope item gets the same Session value here, whatever its component's
                // result was.
                adCollectorSettings = settingsManager.LoadCollectorSettings();
                adCollectorSettings.Session = Session;
                settingsManager.SaveCollectorSettings(adCollectorSettings);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Can NOT save last protection events time for scope item {0}; {1}", result.ScopeItem.Name, ex);
                
                // When the component failed, the rethrown exception carries the component's
                // failure description as its inner exception; otherwise it has no inner exception.
                // The save error itself appears only in the message.
                var exception = result.ExecutionResult.Status == WorkflowComponentStatus.Failed 
                    ? new Exception(result.ExecutionResult.Description) 
                    : null;

                throw new Exception(String.Format("Can NOT save last protection events time for scope item {0}; {1}", result.ScopeItem.Name, ex.Message), exception);
            }
        }

        protected override void OnComponentsExecuted(IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            if (_retentionManager != null)
            {
                // _session is already set here, because creating the retention manager read
                // Session. SessionEnd marks when all components finished.
                var _summaryWorkflowSession = new SessionMetadata()
                {
                    MonitoringPlan = CommonContainerConfiguration.Id.ToString("D"),
                    SessionStart = _session,
                    SessionEnd = DateTime.UtcNow
                };

                foreach (var scopeItem in _processedScopeItems)
                {
                    // A failure for one scope item is traced, and the loop moves on to the rest.
                    try
                    {
                        _retentionManager.ArchiveSessionMetadata(_summaryWorkflowSession, scopeItem);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning("Can NOT Perform Retention for scope item '{0}'; {1}", scopeItem.Name, ex);
                    }
                }
            }
            try
            {
                Trace.TraceInformation("OnComponentsExecuted");
                
                // While an initial report is still needed, the aggregate status update and the
                // summary report are skipped for this run.
                if (NeedInitial)
                {
                    Trace.TraceInformation("Container initial will be executed");
                }
                else
                {

                // Folds all component results into one status. That status drives both the
                // event-log status and the collection state passed to the report workflow.
                var resultStatus = ComponentsExecutionResultHelper.AggregateResults(
                        results.Select(e => e.ExecutionResult).ToList());

                EventLogger.UpdateStatus(SummaryContainerHelper.GetLoggerStatus(resultStatus.Status));

                var collectionState = SummaryContainerHelper.GetCollectionState(resultStatus);
                var workflowBuilder = new AdSummaryWorkflowBuilder(CommonContainerConfiguration.AuditSystemSettings, CommonContainerConfiguration.CommonSettings);

                workflowBuilder.CreateWorkflow(results, collectionState).Run();
                }

            }
            catch (Exception ex)
            {
                // Report errors are logged as a warning and do not stop the steps that follow.
                Trace.TraceError("OnComponentsExecuted for '{0}' failed with exception {1}", CommonContainerConfiguration.AuditSystemSettings.ContainerName, ex);
                LogWarning("Can NOT complete initial or Upload Report Data" + ex.Message, null);
            }
            
            // For each scope, a zero-timeout attempt on the scope's global named lock shows
            // whether another process holds it. If so, the scope's inter-process NeedReRead token
            // is cancelled so that the other process reloads its sources. The using block releases
            // any lock obtained here at once.
            foreach (var scopeItem in CommonContainerConfiguration.ScopeCommonSettings)
            {
                using (var singleInstance = new SingleInstance(SynchronizationHelper.CreateGlobalWaitHandleName(String.Format(@"{0}\{1}", ProductInfo.ProductId, scopeItem.Id))))
                {
                    var needReread = new InterProcessCancellationTokenSource(String.Format(@"AD.NeedReRead.{0}", scopeItem.Id));

                    if (!singleInstance.TryMakeSingleInstance(0))
                    {
                        Trace.TraceInformation("Sources for {0} should be updated", scopeItem.Id);
                        needReread.Cancel();
                    }
                }
            }
            // State-in-time snapshots are uploaded only for full data collection runs, and upload
            // errors become a warning.
            if (_dataCollectionType == DataCollectionType.DataCollection)
            {
                try
                {
                    StateInTimeSnapshotUploadHelper.UploadSnapshot(CommonContainerConfiguration);
                }
                catch (Exception ex)
                {
                    LogWarning("Can NOT Upload State In Time Data: " + ex.Message, null);
                }
            }

            UpdateSitesDb();
        }

        private void UpdateSitesDb()
        {
            try
            {
                var commonConfigSettings = CommonContainerConfiguration;
                ADSitHelper.SynchronizeSitConfiguration(commonConfigSettings);
            }
            catch (Exception ex)
            {
                // Errors are traced with the container name and then swallowed, so a site
                // synchronization failure does not propagate out of OnComponentsExecuted.
                var message = string.Format("Failed containerId={0} while UpdateSitesDb(); {1}",
                    CommonContainerConfiguration.AuditSystemSettings.ContainerName, ex);
                Trace.TraceError(message);
            }
        }
    }
}
