/*
 * Runs video retention and then session retention once per day for one managed object, using a
 * cutoff derived from a configured number of days. Perform computes the cutoff and runs both steps
 * only when replication has loaded a session newer than that cutoff. It then reschedules itself
 * for the next local midnight. Each step stores the cutoff it last used in the shared
 * RetentionState, so a second run with the same cutoff is skipped. Failures are logged and retried
 * after the configured failure delay.
 */
using System;
using UAVR;
using UAVR.Agent;
using UAVR.Common;
using Ellavan.UAVR.Common.EventLog;
using UAVR.ManagedObjectSettings;
using UAVR.Security;
using static UAVR.TraceService;
using TaskLib;
using UAVR.Tasks.SessionRetention;
using UAVRServer.Tasks.SessionReplication;

namespace UAVRServer.Tasks.SessionRetention
{
    public class SessionRetentionTask : BaseDeferedTask
    {
        readonly RetentionState state;
        readonly string moName;
        readonly string myDisplayName;
        /// <summary>
        /// Retention period in days. Null means Configure has not supplied it and Perform does no
        /// work; 0 falls back to 7 days.
        /// </summary>
        private int? maxSessionsLocal;
        readonly SessionRetentionExecutor retentionExecutor;
        readonly ILogger logger;
        readonly SRSReplicationState replicationState;
        readonly ILogWriter logWriter;

        public SessionRetentionTask(ILogger logger, SRSReplicationState replicationState, RetentionState retentionState,
            SessionRetentionExecutor retentionExecutor, string moName,
            string moDisplayName, ILogWriter logWriter)
            : base(logger, moName, TaskType.SessionReplication, ServerEngineConfiguration.Instance.ConfigBasedTaskEnabledCheckInteval)
        {
            this.state = retentionState;
            this.logger = logger;
            this.replicationState = replicationState;
            this.retentionExecutor = retentionExecutor;
            this.moName = moName;
            this.logWriter = logWriter;
            this.myDisplayName = moDisplayName;
        }



        public void Configure(int? localVideoRetentionPeriodDays)
        {
            maxSessionsLocal = localVideoRetentionPeriodDays;
            logger.Info("SessionRetentionTask.Configure", moName, localVideoRetentionPeriodDays);
        }

        #region DoPerform

        private void tryPerformSessionRetention(DateTime dateTimeNow)
        {
            // The stored date is converted to UTC to match the UTC cutoff. The step runs only when
            // the cutoff is strictly later, so repeated runs within one local day are skipped.
            DateTime lastPerformedDateTime = state.LastSessionRetentionDate.ToUniversalTime();
            if (dateTimeNow > lastPerformedDateTime)
            {
                retentionExecutor.PerformSessionRetention(dateTimeNow);
                // The cutoff is saved rather than the current time, and that is what makes the
                // next run with the same cutoff skip.
                state.LastSessionRetentionDate = dateTimeNow;
                logger.Info("SessionRetentionTask.Saved", moName, dateTimeNow);
            }
            else
            {
                logger.Info("SessionRetentionTask.Skipped", moName, lastPerformedDateTime);
            }

        }

        protected override bool Perform()
        {
            try
            {
                if (IsConfigured())
                {
                    DateTime? lastLoadedSessionStartTime = replicationState.lastLoadedSessionStartTime;
                    DateTime retentionDateTime = getRetentionDeleteDateTime().ToUniversalTime();
                    // Retention waits until replication has loaded a session that started after
                    // the cutoff. With none loaded, or only older ones, the iteration is skipped
                    // but still rescheduled.
                    if (lastLoadedSessionStartTime != null && lastLoadedSessionStartTime.Value > retentionDateTime)
                    {
                        // Video retention runs first; if it throws, session retention is not
                        // attempted in this run.
                        tryPerformVideoRetention(retentionDateTime);
                        tryPerformSessionRetention(retentionDateTime);
                    }
                    else
                    {
                        RetentionTaskLogger.Warning("Iteration.Skipped.SessionsWaitingForMoMonitoring", moName);
                    }
                }
                else
                {
                    RetentionTaskLogger.Warning("Iteration.Skipped.ServerConfigurationWaitingForMoMonitoring", moName);
                }
                // The delay is the time left until the next local midnight; for example, a run at
                // 22:30 waits 1 h 30 min.
                ReSchedule(DateTime.Now.Date.AddDays(1) - DateTime.Now);
            }
            catch (Exception e1)
            {
                logWriter.AppendRecord(EventsHelper.GetCommonWarningWithoutItemEvent(myDisplayName, String.Format(StringResources.UnableToDeleteOldVideo, e1.Message)));
                // After a failure the task retries after the fail delay instead of waiting for
                // midnight, and Perform still returns true.
                ReSchedule(ServerEngineConfiguration.Instance.ManagedObjectTaskFailDelay);
                RetentionTaskLogger.Error(string.Format("Error.Server.{0}.Delete.Cleanup", moName), e1);
            }
            return true;
        }
        #endregion

        private void tryPerformVideoRetention(DateTime dateTimeNow)
        {
            DateTime lastPerformedDateTime = state.LastVideoRetentionDate.ToUniversalTime();
            if (dateTimeNow > lastPerformedDateTime)
            {
                retentionExecutor.PerformVideoRetention(dateTimeNow);
                state.LastVideoRetentionDate = dateTimeNow;
                logger.Info("SessionRetentionTask.Saved", moName, dateTimeNow);
            }
            else
            {
                logger.Info("LocalVideo.Removing.Skipped.Reason.Already.Run", moName, lastPerformedDateTime);
            }
        }

        public override bool Enabled
        {
            // The task always reports itself enabled; whether work happens is decided inside
            // Perform.
            get { return true; }
        }

        DateTime getRetentionDeleteDateTime()
        {
            // For example, 30 gives local midnight today minus 30 days, and 0 gives midnight minus
            // 7 days. Perform calls this only when the value is non-null.
            if (maxSessionsLocal != null && maxSessionsLocal != 0)
            {
                return DateTime.Now.Date.AddDays(-maxSessionsLocal.Value);
            }
            return DateTime.Now.Date.AddDays(-7);
        }

        bool IsConfigured()
        {
            return maxSessionsLocal != null;
        }
    }
}
