/*
 * Replicates sessions from a remote session database as a deferred task. Each Perform calls
 * DataUpload, which reads the sessions received after the replication state's last loaded time and
 * hands them to SessionImporter. The importer reports progress through UpdateSRSReplicationState,
 * which updates SRSReplicationState and invokes the onStateUpdated callback, so the state decides
 * where the next run resumes. Perform then reschedules with the success or failure delay and
 * returns true either way.
 */
namespace UAVRServer.Tasks.SessionReplication {
    using System;
    using System.Net;
    using System.Data.SqlTypes;
    using System.Collections.Generic;
    using System.Linq;
    using TaskLib;
    using UAVR.Common;
    using UAVR.Common.EventLog;
    using UAVR;

    using Ellavan.UAVR.Common;
    using Ellavan.UAVR.Common.EventLog;
    using Ellavan.UAVR.ServerLib;

    internal class DataUploadTask : BaseDeferedTask {
        private readonly SessionDatabase m_remoteSessionDb;

        private readonly String m_sessionDbPath;
        private readonly NetworkCredential m_credential;
        private readonly String m_name;
        private readonly String m_whCmd;

        private readonly String m_domain;

        private readonly String m_codeRef;

        private readonly String m_mo;

        private readonly SRSReplicationState m_state;

        private readonly Action m_onStateUpdated;

        private readonly ISessionsMap m_sessionsMapFactory;

        private readonly ILogWriter m_loagWriter;

        private readonly ILogger m_logger;

        /// <summary>
        /// The base task logs through TraceService.SessionReplicationTaskLogger; the logger
        /// argument is only passed on to SessionImporter.
        /// </summary>
        public DataUploadTask(SessionDatabase remoteSessionDB, String path, String name, String domain, NetworkCredential credential, String whCmd, String mo, String codeRef, SRSReplicationState state, Action onStateUpdated, ISessionsMap sessionsMapFactory, ILogWriter logWriter, ILogger logger)
            : base(TraceService.SessionReplicationTaskLogger, mo, TaskType.StorageUpdate, ServerEngineConfiguration.Instance.RegistryBasedTaskEnabledCheckInteval) {
            this.m_remoteSessionDb = remoteSessionDB;
            this.m_sessionDbPath = path;
            this.m_credential = credential;
            this.m_domain = domain;
            this.m_name = name;
            this.m_whCmd = whCmd;
            this.m_codeRef = codeRef;
            this.m_mo = mo;
            this.m_state = state;
            this.m_onStateUpdated = onStateUpdated;
            this.m_sessionsMapFactory = sessionsMapFactory;
            this.m_loagWriter = logWriter;
            this.m_logger = logger;
        }

        public override Boolean Enabled {
            get {
                return true;
            }
        }

        /// <summary>
        /// Any exception from reading or importing is recorded in the event log under the code
        /// reference and delays the next run by ManagedObjectTaskFailDelay. Both paths return true,
        /// so the two outcomes differ only in the reschedule delay.
        /// </summary>
        protected override bool Perform() {
            try {
                this.DataUpload();
                this.ReSchedule(ServerEngineConfiguration.Instance.SessionReplicationRescheduleOnSuccess);
            } catch (Exception ex) {
                this.m_loagWriter.AppendRecord(EventsHelper.GetCommonWarningWithoutItemEvent(this.m_codeRef, 
                    String.Format(StringResources.UnableToSaveToDatabase, ex.Message)));
                this.ReSchedule(ServerEngineConfiguration.Instance.ManagedObjectTaskFailDelay);
                TraceService.SessionReplicationTaskLogger.Error(String.Format("Error occured while replicating data to {0} ", this.m_mo), ex);
            }

            return true;
        }

        private void DataUpload() {
            List<SessionInfo> sessions;
            if(this.m_state.lastLoadedSessionTime != null) {
                sessions = this.m_remoteSessionDb.GetLastSessionsSinceRecieveTime(this.m_state.lastLoadedSessionTime.Value);
            } else {
                // With no prior load, SqlDateTime.MinValue (1753-01-01, the smallest SQL Server
                // datetime) is used, so every session in the remote database qualifies.
                sessions = this.m_remoteSessionDb.GetLastSessionsSinceRecieveTime(SqlDateTime.MinValue.Value);
            }


            TraceService.SessionReplicationTaskLogger.Debug("Exporting data for {0}, {1} sessions with recievedTime greater than {2}", this.m_mo, sessions.Count, this.m_state.lastLoadedSessionTime == null ? "MIN" : this.m_state.lastLoadedSessionTime.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if(sessions.Count > 0) {

                // Sessions are handed over newest EndTime first. The state only moves when the
                // importer calls back into UpdateSRSReplicationState, so an import that throws
                // midway keeps whatever progress it reported before the failure.
                SessionImporter workload = new SessionImporter(sessions.OrderByDescending(x => x.EndTime), this.m_name, this.m_domain, this.m_credential, this.m_whCmd, this.m_remoteSessionDb.PublicPath, this.m_codeRef, this.m_mo, this.m_sessionDbPath, this.UpdateSRSReplicationState, this.m_sessionsMapFactory, this.m_loagWriter, this.m_logger);
                workload.Import();
                TraceService.SessionReplicationTaskLogger.Info("Sessions export for {0} successfully exported. Last recieved time: {1}", this.m_mo, this.m_state.lastLoadedSessionTime);
            }
        }

        /// <summary>
        /// A null argument leaves its field unchanged, so a caller can advance just one of the two
        /// times. onStateUpdated runs on every call, even when both arguments are null.
        /// </summary>
        private void UpdateSRSReplicationState(DateTime? LastRecTime, DateTime? LastStTime)
        {
            if (LastRecTime.HasValue)
                this.m_state.lastLoadedSessionTime = LastRecTime;
            if(LastStTime.HasValue)
                this.m_state.lastLoadedSessionStartTime = LastStTime;
            this.m_onStateUpdated();
        }
    }
}
