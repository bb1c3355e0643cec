/*
 * Uploads Group Policy snapshots for one audit container, first to the long-term archive and then
 * to the state-in-time (SiT) database. OnComponentsCreating stamps one UTC session time, loads the
 * last collected full snapshots and builds the long-term-archive handler. After each scope runs,
 * OnComponentExecuted archives that scope's snapshot and writes the session time into its
 * collector settings. After all scopes finish, OnComponentsExecuted picks the scopes that need SiT
 * uploads, uploads them, logs the aggregate status, syncs SiT configuration and removes obsolete
 * session items. The session time, snapshot dictionary and database handler set in the earlier
 * steps are read by the later ones, so this order must hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.GroupPolicy.DBReporting;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.Settings;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.InitialCompletionServices;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using System.Diagnostics;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    /// <summary>
    /// Subclasses tune behaviour through the virtual hooks: ShouldUpload*, ReadyFor*,
    /// GetNewSnapshots, InitializeSnapshots and OnSitSnapshotsUploaded.
    /// </summary>
    public abstract class GpSnapshotUploaderContainerWorkflow : AdContainerSynchronizedWorkflow
    {
        /// <summary>
        /// Created only in GetCurrentSessions when some scope needs a SiT upload; while it is null,
        /// UploadItemSit does nothing and SitDataUploaded is false.
        /// </summary>
        private GpContainerDatabaseHandler _databaseHandler;
        /// <summary>
        /// Null in freeware mode, so OnComponentExecuted checks it before use.
        /// </summary>
        private GpContainerLtaHandler _ltaHandler;

        /// <summary>
        /// When true, UploadItemSit uploads every ready scope. It is forced true when SiT reporting
        /// is off, and GetCurrentSessions overwrites it with the helper's verdict.
        /// </summary>
        protected bool zeroSessionNeedsToBeReuploaded;

        /// <summary>
        /// Filled by reference in GetCurrentSessions; scopes listed here get uploaded with the
        /// second UploadItemSit flag set to true.
        /// </summary>
        private List<ScopeCommonSettings> _missingScopesSettings = new List<ScopeCommonSettings>();

        /// <summary>
        /// Last collected full snapshots from the audit archive, loaded once per run in
        /// OnComponentsCreating and shared with both handlers.
        /// </summary>
        private Dictionary<string, SnapshotInformation> _repositorySnapshots = new Dictionary<string, SnapshotInformation>();

        /// <summary>
        /// One timestamp for the whole run, so the archive handler, the collector settings of every
        /// scope and the database handler all record the same session.
        /// </summary>
        private DateTime _commonTimeOfSession;

        /// <summary>
        /// The Group Policy workflow id serves both as this workflow's id and as part of the status
        /// directory path.
        /// </summary>
        protected GpSnapshotUploaderContainerWorkflow(Guid containerId, string subsystem, TimeSpan waitTimeout, ExecutionSyncPolicy policy)
            : base(containerId, new Guid(WorkflowsGuids.GPoliciesWorkflowId), subsystem, RepositoryHelper.ConstructStatusDirectoryPath(containerId, new Guid(WorkflowsGuids.GPoliciesWorkflowId)), waitTimeout, policy)
        {
        }
        protected DateTime CommonTimeOfSession
        {
            get { return _commonTimeOfSession; }
            set { _commonTimeOfSession = value; }
        }

        /// <summary>
        /// True as soon as GetCurrentSessions has created a database handler; it does not mean any
        /// upload succeeded.
        /// </summary>
        protected bool SitDataUploaded
        {
            get
            {
                return _databaseHandler != null;
            }
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy.
        /// </summary>
        protected IDictionary<string, SnapshotInformation> InitialSnapshots
        {
            get
            {
                return _repositorySnapshots;
            }
        }

        /// <summary>
        /// The session time is set first and the snapshots are loaded next, because the archive
        /// handler captures both when it is constructed.
        /// </summary>
        protected override void OnComponentsCreating()
        {
            CommonTimeOfSession = DateTime.UtcNow;
            _repositorySnapshots = InitializeSnapshots();

            _ltaHandler = IsFreeware ? null : new GpContainerLtaHandler(CommonContainerConfiguration,
                _repositorySnapshots, CommonTimeOfSession);

            // With SiT off and the default ShouldUploadSitSnapshots, GetCurrentSessions never
            // runs, so this flag stays true while no SiT upload takes place.
            if (!IsSitReportingEnabled())
            {
                Trace.TraceInformation("Container will not get any StateInTime data because of SiT-incapability.");
                zeroSessionNeedsToBeReuploaded = true;
            }
        }

        /// <summary>
        /// Runs once per scope. A failure is rethrown wrapped; if the component itself ended in
        /// Error, its description becomes the inner exception, so both problems surface.
        /// </summary>
        protected override void OnComponentExecuted(ScopeItemWorkflowExecutionResult result)
        {
            try
            {
                if (!ShouldUploadLtaSnapshots)
                    return;

                // The collector session time is rewritten only when the archive upload returns
                // true, so ReadCommonTime later shows whether this run archived the scope.
                if (ReadyForLtaUpload(result) && _ltaHandler != null && _ltaHandler.UploadItemSnapshotToLta(result.ScopeItem))
                    UpdateCommonTime(result);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Failed to upload snapshot to '{0}' long-term archive. {1}", result.ScopeItem.Name, ex);
                var inner = result.ExecutionResult.Status == WorkflowComponentStatus.Error
                    ? new Exception(result.ExecutionResult.Description)
                    : null;
                throw new Exception(string.Format("Failed to upload snapshot to '{0}' long-term archive. {1}", result.ScopeItem.Name, ex.Message), inner); 
            }
        }

        /// <summary>
        /// Loads the collector settings from the scope's real-time directory in the audit archive,
        /// replaces Session with CommonTimeOfSession and saves them back.
        /// </summary>
        protected void UpdateCommonTime(ScopeItemWorkflowExecutionResult result)
        {
            var storageRepository =
                RepositoryFactory.CreateStaRepository(CommonContainerConfiguration.CommonSettings.AuditArchive, result.ScopeItem);
            var manager = new CollectorSettingsManager(storageRepository.RealTimeDirectory);
            var settings = manager.LoadCollectorSettings();
            settings.Session = CommonTimeOfSession;
            manager.SaveCollectorSettings(settings);
        }

        /// <summary>
        /// Reads back the Session value that UpdateCommonTime writes; GetNewFullSnapshots compares
        /// it with the zero session time.
        /// </summary>
        protected DateTime ReadCommonTime(ScopeItemWorkflowExecutionResult result)
        {
            return
                new CollectorSettingsManager(
                    RepositoryFactory.CreateStaRepository(CommonContainerConfiguration.CommonSettings.AuditArchive,
                        result.ScopeItem).RealTimeDirectory).LoadCollectorSettings().Session;
        }

        /// <summary>
        /// Called after the SiT upload and the status update, but before the configuration sync.
        /// </summary>
        protected virtual void OnSitSnapshotsUploaded(IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
        }

        protected virtual bool ShouldUploadLtaSnapshots
        {
            get
            {
                return !IsFreeware;
            }
        }

        protected virtual bool ShouldUploadSitSnapshots
        {
            get
            {
                return IsSitReportingEnabled();
            }
        }

        protected virtual bool ReadyForLtaUpload(ScopeItemWorkflowExecutionResult result)
        {
            return true;
        }

        protected virtual bool ReadyForSitUpload(ScopeItemWorkflowExecutionResult result)
        {
            return true;
        }

        /// <summary>
        /// Results are materialized once, so later passes do not re-run a lazy query. Order: SiT
        /// upload, status log, hook, configuration sync, obsolete removal.
        /// </summary>
        protected override void OnComponentsExecuted(IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            results = results.ToList();
            UpdateSitData(results);

            var result = ComponentsExecutionResultHelper.AggregateResults(
                    results.Select(x => x.ExecutionResult).ToList());
            EventLogger.UpdateStatus(SummaryContainerHelper.GetLoggerStatus(result.Status));

            OnSitSnapshotsUploaded(results);
            try
            {
                ILongTermArchiveSnapshotReader ltaReader = new GroupPolicyLongTermArchiveSnapshotReader();
                // The reader is null when SiT reporting is disabled, so the sync then has only the
                // long-term-archive reader.
                Func<CommonContainerConfiguration, IAuditDatabaseSnapshotReader> databaseReader = config =>
                {
                    return IsSitReportingEnabled()
                        ? new AuditDatabaseSnapshotService(
                            cfg => new GroupPolicyBulkCopyManager(cfg))
                        : null;
                };

                SitConfigurationSync.Synchronize(CommonContainerConfiguration, ltaReader,
                    Guid.Parse(WorkflowsGuids.GPoliciesWorkflowId), databaseReader);
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("'{0}' SiT sync: Failed to synchronize configuration. {1} ",
                    CommonContainerConfiguration.AuditSystemSettings.ContainerName, ex));
            }
            
            // Both the hook and the container settings must allow SiT before old session items are
            // deleted.
            if (ShouldUploadSitSnapshots && IsSitReportingEnabled())
            {
                RemoveObsolete();
            }
        }

        protected bool IsNeedInitial()
        {
            var initialManager = new GpInitialCompletionManager(CommonContainerConfiguration.CommonSettings);
            return ContainerInitialReportHelper.IsNeedInitial(initialManager, CommonContainerConfiguration);
        }

        /// <summary>
        /// Runs a rename check, asks the helper whether the zero session must be re-uploaded (which
        /// also fills _missingScopesSettings), then gathers new snapshots. Any of the three causes
        /// creates _databaseHandler. On an exception it logs a warning and returns whatever
        /// snapshots it found, possibly none, and the handler may stay null.
        /// </summary>
        private IEnumerable<SessionInfo> GetCurrentSessions(Dictionary<string, SnapshotInformation> repositorySnapshots, IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            var snapshots = new List<SessionInfo>();
            try
            {
                new RenameStateInTimeManager().CheckAndUpdate(CommonContainerConfiguration.Id.ToString());
                zeroSessionNeedsToBeReuploaded = GpSitUploadHelper.ZeroSessionNeedsToBeReuploaded(CommonContainerConfiguration, CommonContainerConfiguration.CommonSettings.Meta.ProductId, ref _missingScopesSettings);
                Trace.TraceInformation($"zeroSessionNeedsToBeReuploaded:{zeroSessionNeedsToBeReuploaded}");
                snapshots = GetNewSnapshots(repositorySnapshots, results);
                if (zeroSessionNeedsToBeReuploaded || _missingScopesSettings.Any() || snapshots.Any())
                {
                    Trace.TraceInformation("Re-uploading all bad data");

                    // we have found a broken scopes, need to re-upload them
                    var initSnapshots = zeroSessionNeedsToBeReuploaded || snapshots.Any();
                    _databaseHandler = new GpContainerDatabaseHandler(CommonContainerConfiguration,
                            repositorySnapshots, !initSnapshots)
                    { DateTimeSession = CommonTimeOfSession };
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                LogWarning("Error: unable to support SIT-data. " + ex.Message + " Report Collector is unable to get the scope list." 
                    + " Possibly, AD configuration has been changed since last AD bulk query. " 
                    + "Contact Ellavan Support for RevisionNum update procedure.", null);
            }
            return snapshots;
        }

        protected virtual List<SessionInfo> GetNewSnapshots(Dictionary<string, SnapshotInformation> lastRepositorySnapshots, IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            return GetNewFullSnapshots(lastRepositorySnapshots, results);
        }

        /// <summary>
        /// Reads the zero session time once. A scope is reported only when it has a full snapshot
        /// newer than the last collected one and its recorded session time passes
        /// NeedToUploadSession against the configured ImportDays.
        /// </summary>
        private List<SessionInfo> GetNewFullSnapshots(Dictionary<string, SnapshotInformation> lastRepositorySnapshots, IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            var snapshots = new List<SessionInfo>();
            var zeroSessionUtc = GPSitHelper.CreateBulkCopyManager(CommonContainerConfiguration.ReportingSettings, CommonContainerConfiguration.AuditSystemSettings.ContainerName, CommonContainerConfiguration.Id).GetZeroSessionDateTime(CommonContainerConfiguration.CommonSettings.Meta.ProductId);
            Trace.TraceInformation($"zeroSessionUtc:{zeroSessionUtc}; ContainerName:{CommonContainerConfiguration.AuditSystemSettings.ContainerName}; currentTimeOfSession:{CommonTimeOfSession}");
            foreach (var result in results)
            {
                SnapshotInformation repositorySnapshot;
                if (TryGetNewFullGpSnapshot(lastRepositorySnapshots, result.ScopeItem, out repositorySnapshot))
                {
                    var dataSessionTime = ReadCommonTime(result);
                    if (NeedToUpload(dataSessionTime, zeroSessionUtc))
                    {
                        Trace.TraceInformation($"Found new snapshot; ScopeItem:{result.ScopeItem}; Name:{repositorySnapshot.Name}.");
                        snapshots.Add(new SessionInfo(result.ScopeItem, repositorySnapshot.Name));
                    }
                }
            }
            return snapshots;
        }

        private bool TryGetNewFullGpSnapshot(Dictionary<string, SnapshotInformation> lastRepositorySnapshots, ScopeCommonSettings scope, out SnapshotInformation snapshot)
        {
            return GpSnapshotRepositoryHelper.TryGetNewFullGpSnapshot(scope, CommonContainerConfiguration.CommonSettings.AuditArchive, lastRepositorySnapshots, out snapshot);
        }

        private bool NeedToUpload(DateTime dataSessionTime, DateTime zeroSessionUtc)
        {
            return SitUploadHelper.NeedToUploadSession(dataSessionTime, zeroSessionUtc, CommonContainerConfiguration.AuditSystemSettings.StateInTimeSettings.ImportDays);
        }

        /// <summary>
        /// Subclasses can replace the source of the initial snapshot dictionary.
        /// </summary>
        protected virtual Dictionary<string, SnapshotInformation> InitializeSnapshots()
        {
            return GetRepositorySnapshots();
        }

        /// <summary>
        /// On failure it logs a warning and returns an empty dictionary, so the run continues
        /// without the earlier snapshots.
        /// </summary>
        private Dictionary<string, SnapshotInformation> GetRepositorySnapshots()
        {
            var snapshots = new Dictionary<string, SnapshotInformation>();
            try
            {
                snapshots = GpSnapshotRepositoryHelper.GetLastCollectedFullGpSnapshots(CommonContainerConfiguration.ScopeCommonSettings, CommonContainerConfiguration.CommonSettings.AuditArchive);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                LogWarning("Error: unable to get LTA-snapshots. " + ex.Message, null);
            }
            return snapshots;
        }

        /// <summary>
        /// Branches are checked in priority order. A zero-session re-upload covers every scope with
        /// flag false. Otherwise a missing scope uploads with flag true, and a scope found in
        /// updatedSessions uploads with flag false. Any other scope is skipped. Each scope's errors
        /// are caught here, so one failing scope does not stop the rest.
        /// </summary>
        private void UploadItemSit(ScopeItemWorkflowExecutionResult result, IEnumerable<SessionInfo> updatedSessions)
        {
            try
            {
                if (_databaseHandler == null) return;

                // The handle is keyed by SQL instance, database and workflow id and is released
                // when the using block ends.
                using (var sitSyncSingleInstance = CommonSitHelper.CreateSitSyncHandle(
                    CommonContainerConfiguration.ReportingSettings.SqlServerInstance,
                    CommonContainerConfiguration.ReportingSettings.Database,
                    Guid.Parse(WorkflowsGuids.GPoliciesWorkflowId)))
                {
                    // Waits with an infinite timeout for the single-instance slot before touching
                    // the database.
                    sitSyncSingleInstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
                    if (zeroSessionNeedsToBeReuploaded)
                    {
                        if (_databaseHandler.UploadItemSnapshot(result.ScopeItem, false))
                        {
                            // Each successful upload is committed at once rather than batched to
                            // the end.
                            _databaseHandler.Commit();
                        }
                    }
                    else if (_missingScopesSettings.Any(scp => scp.Id == result.ScopeItem.Id))
                    {
                        if (_databaseHandler.UploadItemSnapshot(result.ScopeItem, true))
                        {
                            _databaseHandler.Commit();
                        }
                        return;
                    }
                    else if (updatedSessions.Any(s => s.ScopeSettings.Id == result.ScopeItem.Id))
                    {
                        if (_databaseHandler.UploadItemSnapshot(result.ScopeItem, false))
                        {
                            _databaseHandler.Commit();
                        }
                    }
                }
             }
            catch (Exception ex)
            {
                Trace.TraceWarning("Failed to upload snapshot to SiT database for '{0}'. {1}", result.ScopeItem.Name, ex);
                LogWarning("Warning: error loading SiT-snapshots to SiT database for " + result.ScopeItem.Name + " "
                    + ex.Message, result.ScopeItem.Name);
            }
        }

        /// <summary>
        /// Skipped in freeware mode or when SiT upload is not wanted. The sessions are computed
        /// once and shared by every scope's upload.
        /// </summary>
        private void UpdateSitData(IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            if (ShouldUploadSitSnapshots && !IsFreeware)
            {
                results = results.ToList();

                var updatedSnapshots = GetCurrentSessions(_repositorySnapshots, results).ToList();
                foreach (var result in results)
                {
                    if (ReadyForSitUpload(result))
                    {
                        UploadItemSit(result, updatedSnapshots);
                    }
                }

                // Final commit for any pending work; the null check covers runs where no handler
                // was created.
                _databaseHandler?.Commit();
            }
        }

        /// <summary>
        /// Failures are only traced, so a cleanup error never fails the workflow.
        /// </summary>
        private void RemoveObsolete()
        {
            try
            {
                var commonConfig = CommonContainerConfiguration;
                GPSitHelper.RemoveUnusedSessionItems(commonConfig);
            }
            catch (Exception ex)
            {
                var message = string.Format(
                    "'{0}' SiT sync: Failed to remove obsolete information from SiT database. {1} ",
                    CommonContainerConfiguration.AuditSystemSettings.ContainerName, ex);
                Trace.TraceError(message);
            }
        }

        /// <summary>
        /// Both the reporting database and the state-in-time feature must be enabled.
        /// </summary>
        private bool IsSitReportingEnabled()
        {
            return CommonContainerConfiguration.ReportingSettings.Enabled &&
                   CommonContainerConfiguration.AuditSystemSettings.StateInTimeSettings.Enabled;
        }
    }
}
