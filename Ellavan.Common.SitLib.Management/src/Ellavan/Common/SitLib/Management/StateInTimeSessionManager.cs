/*
 * Runs state-in-time synchronization for the containers of one audited system. It picks containers
 * from configuration, and for each one it can do three stages in order: upload "zero" session
 * snapshots into the audit database and move them to long-term storage, prune long-term snapshots
 * older than the retention period, and rewrite the stored session state if either stage changed
 * anything. Each stage holds named SitMutex locks while it touches shared snapshot, database or
 * state data. Failures are traced and raised through HealthLogTracer instead of being thrown, and
 * per-scope outcomes are collected in Status.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers;
using Ellavan.Common.Services;
using Ellavan.Common.SitLib.Management.Configuration;
using Ellavan.Common.SitLib.Management.Database;
using Ellavan.Common.SitLib.Management.Snapshot;
using Ellavan.Common.SitLib.Management.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ErrorCode = Ellavan.Common.SitLib.Management.Utils.HealthLogTracer.ErrorCode;

namespace Ellavan.Common.SitLib.Management
{
    /// <summary>
    /// One instance serves one audited system; Status keeps growing across calls on the same
    /// instance.
    /// </summary>
    public class StateInTimeSessionManager
    {
        private readonly IConfigServer _configServer;
        private readonly string _auditedSystemId;
        private readonly Guid _auditedSystemGuid;
        private StateInTimeConfigurationUpdater _configurationUpdater;
        private StateInTimeStateConfiguration _stateConfiguration;

        private readonly CancellationToken _cancellationToken;
        /// <summary>
        /// Reads, writes and deletes the STA, zero-session and LTA snapshot sets for a container.
        /// </summary>
        private readonly Ellavan.Common.SitLib.Management.Snapshot.IStorageSnapshotHandler _snapshotHandler;
        /// <summary>
        /// Builds a database session for a container's reporting database; every result is disposed
        /// after use.
        /// </summary>
        private readonly Func<CommonContainerConfiguration, IDatabaseSessionHandler> _databaseSessionManager;
        /// <summary>
        /// Returns the mutex names to lock for a container and a combination of session flags.
        /// </summary>
        private readonly Func<CommonContainerConfiguration, SessionType, IEnumerable<string>> _mutexesNameProvider;

        /// <summary>
        /// Keyed by container id, then by scope id; the value is the hasErrors flag from the
        /// zero-session stage.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, bool>> _status = new Dictionary<string, Dictionary<string, bool>>();


        public StateInTimeSessionManager(
            IConfigServer configServer,
            string auditedSystemId,
            Ellavan.Common.SitLib.Management.Snapshot.IStorageSnapshotHandler ltaSnapshotReader,
            Func<CommonContainerConfiguration, IDatabaseSessionHandler> databaseSessionManager,
            Func<CommonContainerConfiguration, SessionType, IEnumerable<string>> mutexesNameProvider,
            CancellationToken cancellationToken)
        {
            _configServer = configServer;
            _auditedSystemId = auditedSystemId;
            // Throws if auditedSystemId is not a GUID string, so a bad id fails here rather than
            // during synchronization.
            _auditedSystemGuid = new Guid(auditedSystemId);
            _snapshotHandler = ltaSnapshotReader;
            _databaseSessionManager = databaseSessionManager;
            _mutexesNameProvider = mutexesNameProvider;
            _cancellationToken = cancellationToken;

            // The updater exists from construction on, so the state stage can use it without a
            // null check.
            SetConfigurationUpdater(new StateInTimeConfigurationUpdater(_auditedSystemId, _configServer));
        }



        private StateInTimeConfigurationUpdater GetConfigurationUpdater() => _configurationUpdater;
        private void SetConfigurationUpdater(StateInTimeConfigurationUpdater x) { _configurationUpdater = x; }

        private StateInTimeStateConfiguration GetStateConfiguration() => _stateConfiguration;
        private void SetStateConfiguration(StateInTimeStateConfiguration x) { _stateConfiguration = x; }


        public string AuditedSystemId => _auditedSystemId;

        /// <summary>
        /// Returns the live dictionary, so callers see entries added by later synchronizations.
        /// </summary>
        public Dictionary<string, Dictionary<string, bool>> Status => _status;




        /// <summary>
        /// Gates synchronization on the session flags; the bool result of Synchronize is not used.
        /// </summary>
        public void Start(SessionType sessionType, string moId)
        {
            Trace.TraceInformation($"Session manager started with following session type: {sessionType}.");

            // Proceeds only if Zero or LTS is set; a value with neither flag, for example only
            // STS, returns here.
            if ((sessionType & SessionType.Zero) == 0 && (sessionType & SessionType.LTS) == 0)
            {
                Trace.TraceInformation("Session type doesn't require to run synchronization session.");
                return;
            }

            Synchronize(sessionType, moId);
        }

        /// <summary>
        /// Returns false only when no container passes the filters; per-container errors still give
        /// true.
        /// </summary>
        public bool Synchronize(SessionType sessionType, string moId)
        {
            // A null or empty moId keeps every scoped item; otherwise ids are matched ordinally
            // ignoring case. A container is kept only when reporting, audit system and
            // state-in-time settings are all enabled. The query is deferred, so Count() and the
            // foreach each run it again.
            var containers = CommonContainerConfigurationHelper
                .GetScopedItems(null, new[] { _auditedSystemGuid }, _configServer)
                .Where(x => !string.IsNullOrEmpty(moId) ? x.Key.Key.ToString().EqualsOrdinalIgnoreCase(moId) : true)
                .Select(x => x.Key.Key)
                .Select(id => new AuditCoreHelpers.ConfigServerHelpers.CommonContainerConfigurationProvider(id, _auditedSystemGuid).GetConfiguration())
                .Where(x => x.ReportingSettings.Enabled && x.AuditSystemSettings.Enabled && x.AuditSystemSettings.StateInTimeSettings.Enabled);

            if (containers.Count() == 0)
            {
                Trace.TraceInformation($"There is no any enabled container to run synchronization session.");
                return false;
            }

            foreach (var container in containers)
            {
                Trace.TraceInformation($"Running syncronization session for container '{container.Name}' with id '{container.Id}'.");
                Synchronize(sessionType, container);
            }

            return true;
        }

        /// <summary>
        /// Stage order matters: the zero-session stage sets hasErrors before Status is written, and
        /// both earlier stages set the flag that starts the state stage.
        /// </summary>
        private void Synchronize(SessionType sessionType, CommonContainerConfiguration container)
        {
            bool hasErrors = false;
            bool lastSessionDateTimeRegistryChanged = false;

            // Zero-session stage: gather the newest zero-session time, upload it to the database,
            // then move older zero snapshots to LTA.
            if ((sessionType & SessionType.Zero) != 0)
            {
                // DateTime.MinValue stays as the marker for no zero session found.
                var lastConfirmedZeroSessionTime = DateTime.MinValue;
                IEnumerable<SnapshotInformation> recentZeroSessions = null;
                try
                {
                    // This lock covers only the snapshot reads and copies; it is released in the
                    // finally before any database work starts.
                    var generalAms = SitMutex.Lock(_mutexesNameProvider(container, SessionType.STS | SessionType.Zero), _cancellationToken);

                    try
                    {
                        // When STA snapshots exist, all of them are written as zero-session
                        // snapshots stamped with the newest STA time.
                        var existingZeroSessions = _snapshotHandler.ReadSTASnapshots(container).OrderByDescending(x => x.TimeOfSnapshot);
                        if (existingZeroSessions.Any())
                        {
                            lastConfirmedZeroSessionTime = existingZeroSessions.First().TimeOfSnapshot;
                            _snapshotHandler.WriteZeroSessionSnapshots(container, existingZeroSessions, lastConfirmedZeroSessionTime);
                        }

                        // The newest zero-session snapshot, if any, replaces the time taken from
                        // the STA set.
                        recentZeroSessions = _snapshotHandler.ReadZeroSessionSnapshots(container, DateTime.MaxValue).OrderByDescending(x => x.TimeOfSnapshot);
                        if (recentZeroSessions.Any())
                        {
                            lastConfirmedZeroSessionTime = recentZeroSessions.First().TimeOfSnapshot;
                        }
                    }
                    finally
                    {
                        generalAms?.Dispose();
                    }

                    var containerSessions = new List<SnapshotInfo>();

                    var isSynchronyzatedContainers = false;
                    DateTime lastSuccessfullSessionTime = DateTime.MinValue;
                    // With no zero session there is nothing to upload, and
                    // isSynchronyzatedContainers stays false, so the LTA move below is skipped
                    // too.
                    if (lastConfirmedZeroSessionTime == DateTime.MinValue)
                    {
                        Trace.TraceInformation("There is no any 0 session.");
                    }
                    else
                    {
                        // The lock name joins SQL instance and database, for example "SRV" and
                        // "Audit" give "SRV_Audit", so containers sharing one reporting database
                        // are serialized.
                        using (var dsms = SitMutex.Lock(container.ReportingSettings.SqlServerInstance + "_" + container.ReportingSettings.Database, _auditedSystemId, _cancellationToken))
                        using (var auditStorageDatabase = _databaseSessionManager(container))
                        {
                            lastSuccessfullSessionTime = auditStorageDatabase.GetZeroSessionDateTime();
                            // If the database already holds the newest snapshot time, the upload
                            // is skipped.
                            if (lastSuccessfullSessionTime == lastConfirmedZeroSessionTime)
                            {
                                Trace.TraceInformation($"There is confirmed zero session, with the same date {lastConfirmedZeroSessionTime}.");
                            }
                            else
                            {
                                Trace.TraceInformation($"Processing sessions between {lastSuccessfullSessionTime} and {lastConfirmedZeroSessionTime}.");
                                containerSessions = new List<SnapshotInfo>();

                                // Snapshots are matched to a scope by comparing ScopeId to the
                                // scope id string; a scope can contribute several snapshots, and
                                // snapshots with no matching scope are ignored.
                                foreach (var sessionProvider in container.ScopeCommonSettings)
                                {
                                    foreach (var snapshot in recentZeroSessions.Where(x => x.ScopeId == sessionProvider.Id.ToString()))
                                    {
                                        containerSessions.Add(new SnapshotInfo(sessionProvider, snapshot.PathName));
                                        VerboseTracer.Trace($"Container '{sessionProvider.Id}' uses '{Path.GetFileName(snapshot.PathName)}'.");
                                    }
                                }

                                // With no matches nothing is uploaded and the flags stay false,
                                // even though the times differ.
                                if (containerSessions.Count() > 0)
                                {
                                    auditStorageDatabase.InitializeDatabaseStoringSession();
                                    auditStorageDatabase.UploadSession(containerSessions, lastConfirmedZeroSessionTime, true, _cancellationToken);
                                    isSynchronyzatedContainers = true;
                                    lastSessionDateTimeRegistryChanged = true;
                                    Trace.TraceInformation($"Syncronyzation done.");
                                }
                            }
                        }

                        // The move runs only after an upload, and not when the database returned
                        // DateTime.MinValue before it.
                        if (isSynchronyzatedContainers && lastSuccessfullSessionTime != DateTime.MinValue)
                        {
                            try
                            {
                                using (SitMutex.Lock(_mutexesNameProvider(container, SessionType.Zero | SessionType.LTS), _cancellationToken))
                                {
                                    // Zero snapshots selected by the previous database time are
                                    // written to LTA before they are deleted, so if the write
                                    // fails they stay in zero storage.
                                    var snapshotRestoredAfterSecondDbCommand = _snapshotHandler.ReadZeroSessionSnapshots(container, lastSuccessfullSessionTime);
                                    if (snapshotRestoredAfterSecondDbCommand.Any())
                                    {
                                        _snapshotHandler.WriteLTASnapshots(container, snapshotRestoredAfterSecondDbCommand);
                                        _snapshotHandler.DeleteZeroSessionSnapshots(container, lastSuccessfullSessionTime);
                                        lastSessionDateTimeRegistryChanged = true;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceError("[{0}] Failed store session to LTA: {1}", container.AuditSystemSettings.ContainerName, ex);

                                // Cancellation returns before Status.Add, so a cancelled container
                                // leaves no Status entry.
                                if (ex is OperationCanceledException)
                                {
                                    return;
                                }

                                HealthLogTracer.RaiseEventLogged(
                                            container.Id,
                                            container.Name,
                                            ErrorCode.FAILED_STORE_SESSION_TO_LTA,
                                            new[] { ex.Message });
                                // Other failures only mark the scopes as failed; the later stages
                                // still run.
                                hasErrors = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("[{0}] Failed syncronize 0 sessions: {1}", container.AuditSystemSettings.ContainerName, ex);

                    // As above, cancellation ends this container's work with no Status entry and
                    // no LTS or state stage.
                    if (ex is OperationCanceledException)
                    {
                        return;
                    }

                    HealthLogTracer.RaiseEventLogged(
                                container.Id,
                                container.Name,
                                ErrorCode.FAILED_TO_SYNCRONIZE_ZERO_SESSIONS,
                                new[] { ex.Message });
                    hasErrors = true;
                }
            }

            // Every scope of the container gets the same flag, which stays false when the Zero
            // flag is not set. Add throws if this container id was already recorded on this
            // instance, and ToDictionary throws on duplicate scope ids.
            Status.Add(container.Id.ToString(), container.ScopeCommonSettings.ToDictionary(x => x.Id.ToString(), x => hasErrors));

            // LTS stage: delete long-term snapshots older than the retention period.
            if ((sessionType & SessionType.LTS) != 0)
            {
                try
                {
                    using (SitMutex.Lock(_mutexesNameProvider(container, SessionType.LTS), _cancellationToken))
                    {
                        // Oldest first, so the loop can stop at the first snapshot still in
                        // retention.
                        var allLtaSessions = _snapshotHandler.ReadLTASnapshots(container).OrderBy(x => x.TimeOfSnapshot);
                        var expiredLtaSnapshots = new List<SnapshotInformation>();
                        foreach (var lta in allLtaSessions)
                        {
                            // Retention is counted as RetentionPeriodForSessions × 30 days from
                            // DateTime.UtcNow. With 3 that is 90 days: a snapshot 100 days old is
                            // expired, and one 80 days old ends the scan.
                            if ((DateTime.UtcNow - lta.TimeOfSnapshot) <= TimeSpan.FromDays(container.CommonSettings.AuditArchive.RetentionPeriodForSessions * 30))
                            {
                                break;
                            }

                            // Only the leading run of old snapshots is collected; nothing after
                            // the first snapshot in retention is checked.
                            expiredLtaSnapshots.Add(lta);
                        }

                        if (expiredLtaSnapshots.Any())
                        {
                            lastSessionDateTimeRegistryChanged = true;
                            _snapshotHandler.DeleteLTASnapshots(container, expiredLtaSnapshots);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This failure is reported but does not change Status, which is already
                    // written, and cancellation gets no separate handling here.
                    Trace.TraceError("[{0}] Failed clear LTA sessions: {1}", container.AuditSystemSettings.ContainerName, ex);
                    HealthLogTracer.RaiseEventLogged(
                                container.Id,
                                container.Name,
                                ErrorCode.FAILED_TO_CLEAR_LTA_SESSIONS,
                                new[] { ex.Message });
                }
            }


            // The stored state is rewritten only when an upload, LTA move or LTA deletion
            // happened.
            if (lastSessionDateTimeRegistryChanged)
            {
                try
                {
                    // Locking on the audited system id serializes this read, modify and write of
                    // the shared state across containers.
                    using (SitMutex.Lock(_auditedSystemId, _cancellationToken))
                    {
                        var state = GetConfigurationUpdater().ReadState();
                        // The synchronizer changes the state object in place; the database
                        // snapshot factory ignores its argument and always uses the stored session
                        // builder.
                        var synchronizer = new StateInTimeConfigurationSynchronizer(
                                                            state,
                                                            _snapshotHandler,
                                                            x => new AuditDatabaseSnapshotHandler(_databaseSessionManager));

                        synchronizer.Synchronyze(container);

                        // The same state object is written back, so changes reach storage only if
                        // Synchronyze completes.
                        GetConfigurationUpdater().UpdateState(state);
                    }
                }
                catch (Exception ex)
                {
                    // A failure here leaves the stored state as it was before the read; the
                    // snapshot changes made earlier are not undone.
                    Trace.TraceError("[{0}] Failed syncronize sessions state: {1}", container.AuditSystemSettings.ContainerName, ex);
                    HealthLogTracer.RaiseEventLogged(
                                container.Id,
                                container.Name,
                                ErrorCode.FAILED_TO_SYNCRONIZE_SESSIONS_STATE,
                                new[] { ex.Message });
                }
            }
        }
    }
}
