/*
 * Sends periodic mail reports for one managed object as a deferred task. Configure must be called
 * with the object's definition before any report can go out: it stores the definition and builds a
 * SlidingSchedule from the mail settings. Each Perform runs SendReport, which checks Enabled and
 * the schedule, reads license info, and mails either a session report or a license-expired notice
 * through MailSender; Perform then reschedules the task. ReporterState carries lastMailingTime and
 * lastSessionTime across runs, and lastSessionTime sets which sessions the next report includes.
 */
namespace UAVRServer.Tasks.Reporting {
    using System;
    using System.Collections.Generic;
    using TaskLib;
    using UAVR;
    using UAVR.Common;
    using UAVR.Common.EventLog;
    using UAVR.Tasks.Reporting;
    using Ellavan.UAVR.Common;
    using Ellavan.UAVR.Common.EventLog;
    using Ellavan.UAVR.Common.Helpers;
    using Ellavan.UAVR.ServerLib;
    using Ellavan.UAVR.ServerLib.Configuration;
    using Ellavan.UAVR.ServerLib.Licensing;
    using System.Diagnostics;
    using System.Threading;

    public class ReportMailTask : BaseDeferedTask {
        private ManagedObjectDefinition m_moConfig;

        private readonly ISessionDatabase m_sessionDb;

        private readonly string m_moName;

        private readonly ReporterState m_state;

        private readonly ILogger m_logger;
        private readonly ILogWriter m_logWriter;

        /// <summary>
        /// Set only by Configure and null until then. This does no harm because Enabled is false
        /// while MOConfig is null, so SendReport returns before IsTooEarlyToExecute reads the
        /// schedule.
        /// </summary>
        private SlidingSchedule m_shedule;

        /// <summary>
        /// Anchor for the sliding schedule. It is recomputed only when the schedule's time of day
        /// changes, so changing ReportPeriod alone keeps the existing anchor.
        /// </summary>
        private DateTime m_firstStartTime;

        /// <summary>
        /// UTC time of the last report attempt in this process. It is null until the first attempt,
        /// so until then IsTooEarlyToExecute only checks whether now is before the first start
        /// time.
        /// </summary>
        private DateTime? m_sheduledTime;

        public ReportMailTask(ILogger logger, string moName, ISessionDatabase sessionDb, ReporterState state, ILogWriter logWriter)
            : base(logger, moName, TaskType.Report, ServerEngineConfiguration.Instance.ConfigBasedTaskEnabledCheckInteval) {
            this.m_logger = logger;
            this.m_sessionDb = sessionDb;
            this.m_moName = moName;
            this.m_state = state;
            this.m_logWriter = logWriter;
        }

        private ManagedObjectDefinition MOConfig {
            get {
                return this.m_moConfig;
            }

            set {
                this.m_moConfig = value;
            }
        }

        /// <summary>
        /// False until Configure has supplied a definition. After that it requires the mail
        /// configuration to be present, mail to be enabled and the configuration itself to be
        /// enabled; the conditions are evaluated left to right, so the null checks guard the member
        /// accesses that follow them.
        /// </summary>
        public override Boolean Enabled {
            get {
                return this.MOConfig != null && this.MOConfig.ServerConfiguration.mailCfg != null &&
                       this.MOConfig.ServerConfiguration.mailCfg.IsEnabled && this.MOConfig.ServerConfiguration.configurationEnabled;
            }
        }

        public void Configure(ManagedObjectDefinition moConfig) {
            this.m_logger.Info("[{0}] Mail report task configuring after configuration applying", this.m_moName);
            this.MOConfig = moConfig;

            // ReportPeriod is given in hours; for example, 24 gives a daily interval that starts
            // at ReportStartTime.
            SlidingSchedule newShedule = new SlidingSchedule(this.MOConfig.ServerConfiguration.mailCfg.ReportStartTime, TimeSpan.FromHours(moConfig.ServerConfiguration.mailCfg.ReportPeriod));
            if (this.m_shedule == null || (this.m_shedule.FirstStartTimeOfDay != newShedule.FirstStartTimeOfDay)) {
                this.m_firstStartTime = newShedule.ComputeFirstStartTime(DateTime.UtcNow);
            }

            this.m_shedule = newShedule;
        }

        private void SendReport() {
            if (!Enabled) {
                this.m_logger.Warning("[{0}] Mail report task temporary skipped, because this task is lack of license or disabled in configuration", this.m_moName);
                return;
            }

            try {
                // The time check below runs only when opening the configuration-changed event
                // throws. When the named event can be opened, that check is bypassed and the
                // report is sent in this run.
                EventWaitHandle.OpenExisting(RegistryBasedTriggerCheckTask.ConfigurationChangedEvent);
                this.m_logger.Info("Skip report execution due to configuration change detection before. ");
            } catch (Exception) {
                if (this.IsTooEarlyToExecute()) {
                    // it's too early to execute task, should return
                    this.m_logger.Debug("[{0}] Mail report task begin executing.. Last mailed {1}", this.m_moName, this.m_state.lastMailingTime);
                    return;
                }
            }

            // Both times are recorded before the license lookup and the send. A run that fails
            // after this point therefore still counts as this slot's report for
            // IsTooEarlyToExecute.
            this.m_state.lastMailingTime = DateTime.Now;
            this.m_sheduledTime = DateTime.UtcNow;
            this.m_logger.Debug("[{0}] Mailing report reading license info before send mailing at {1}. Report was configured to start on {2}", this.m_moName, this.m_state.lastMailingTime, this.MOConfig.ServerConfiguration.mailCfg.ReportStartTimeString);
            LicenseInfo licInfo = null;
            // A license lookup failure is logged and then returns normally, so Perform reschedules
            // with the success delay rather than the failure delay.
            try {
                licInfo = UAVR.ServerLib.ProductInfo.GetLicenseInfo();
            } catch (Exception ex) {
                TraceService.CommonLogger.Warning("Exception while retreiving license info for registered modules", ex);
                this.m_logWriter.AppendRecord(
                    EventsHelper.GetCommonWarningWithoutItemEvent(this.MOConfig.DisplayName, "Exception while retreiving license info for registered modules"));
                return;
            }

            MailSender mailSender = new MailSender(this.m_logger, this.m_logWriter, this.m_moName);

            if (licInfo.IsValid) { // yes licence valid
                List<SessionInfo> sessions = this.m_sessionDb.GetLastRecievedSessions(this.m_state.lastSessionTime);

                mailSender.SendNormalReport(new MailReportData(licInfo, this.MOConfig, this.m_sessionDb.PublicPath, sessions));

                // if session count is 0, state won't be updated
                if (sessions.Count > 0) {
                    // Saving the time of SessionDB sending report
                    DateTime lastTimeInReport = default(DateTime);
                    // Takes the maximum recievedTime rather than the last element, because the
                    // code does not rely on list order. For example, times of 10:05, 10:20 and
                    // 10:10 make 10:20 the lower bound for the next report.
                    foreach (var session in sessions) {
                        if (session.recievedTime > lastTimeInReport) {
                            lastTimeInReport = session.recievedTime;
                        }
                    }
                    this.m_state.lastSessionTime = lastTimeInReport;
                }

                this.m_logger.Info("[{0}] Mailing report was send. Exported {1} sessions from SessionDB, LastSessionId {2}", this.m_moName, sessions.Count, this.m_state.lastSessionTime);
            } else {
                // No path or sessions are passed and lastSessionTime is not advanced. Sessions
                // that are not reported now are picked up by a later report once the license is
                // valid.
                mailSender.SendLicenseExpiredReport(new MailReportData(licInfo, this.MOConfig, null, null));
                this.m_logger.Info("[{0}] Mailing report was send, due to license expiration", this.m_moName);
            }
        }

        /// <summary>
        /// It is too early when a period is configured and either of two things holds: an attempt
        /// was already made at or after the current slot start (the next start minus one Interval),
        /// or the first start time has not arrived yet. For example, with a 24-hour Interval and a
        /// next start of 08:00 tomorrow, the slot starts at 08:00 today, so an attempt at 09:00
        /// today blocks this run. A ReportPeriod of 0 or less is never too early.
        /// </summary>
        private bool IsTooEarlyToExecute() {
            DateTime now = DateTime.UtcNow;
            DateTime nextStartTime = this.m_shedule.ComputeNextStartTime(this.m_firstStartTime, now);

            return this.MOConfig.ServerConfiguration.mailCfg.ReportPeriod > 0 &&
                   ((this.m_sheduledTime.HasValue && this.m_sheduledTime.Value >= nextStartTime.Add(-this.m_shedule.Interval)) || now < this.m_firstStartTime);
        }

        /// <summary>
        /// Always returns true; success and failure differ only in the reschedule delay. A failure
        /// is also written to the event log with the exception message.
        /// </summary>
        protected override bool Perform() {
            try {
                this.SendReport();
                this.ReSchedule(ServerEngineConfiguration.Instance.MailTaskRescheduleOnSuccess);
                return true;
            } catch (Exception ex) {
                this.ReSchedule(ServerEngineConfiguration.Instance.ManagedObjectTaskFailDelay);
                this.m_logger.Error(String.Format("[{0}] Mail report task failed. ", this.m_moName), ex);
                this.m_logWriter.AppendRecord(EventsHelper.GetCommonWarningWithoutItemEvent(this.MOConfig.DisplayName,
                    String.Format(StringResources.EmailDeliveryFailed, ex.Message)));
                return true;
            }
        }
    }
}
