/*
 * Runs retention over an audit repository. The constructor builds the short-term repository and
 * its period settings from the audit archive settings, and PerformRetention then runs a fixed
 * sequence of clean-up steps. Snapshots are trimmed first, unconditionally. Membership archiving,
 * history clearing and archived-database trimming run only when membership auditing is on, and
 * logon trimming runs only when logon auditing is on. An optional custom policy runs last with the
 * short-term period. Each step catches its own exceptions and reports them by trace or through the
 * logger, so a failing step does not stop the ones after it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.LogonEventsStorage;
using Ellavan.ADA.Common.Properties;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.IO;
using Status = Ellavan.Auditing.Services.EllavanLogging.Status;

namespace Ellavan.ADA.Common.Repository
{
    public abstract class CommonRetentionPolicy : IRetentionPolicy
    {
        #region Protected

        protected abstract AuditArchive GetAuditArchive();

        #endregion// Protected

        #region Fields
        private readonly ActiveDirectoryCommonSettings adCommonSettings;

        private readonly CommonRetentionPolicySettings retentionPolicySettings;

        private readonly ILogger logger;

        /// <summary>
        /// Optional extra step. PerformRetention skips it when it is null and otherwise passes it
        /// the short-term period.
        /// </summary>
        private readonly IRetentionPolicyByDays customRetentionPolicy;
        /// <summary>
        /// Trims repository snapshots. The four-argument constructor sets it from its argument; the
        /// three-argument constructor replaces it with a policy built from the repository and the
        /// short-term period.
        /// </summary>
        private readonly IRetentionPolicy repositoryRetentionPolicy;
        private Repository repository;
        #endregion// Fields

        protected CommonRetentionPolicy(ActiveDirectoryCommonSettings settings, ILogger logger, IRetentionPolicyByDays customRetentionPolicy, IRetentionPolicy repositoryRetentionPolicy)
        {
            adCommonSettings = settings;
            this.logger = logger;
            this.customRetentionPolicy = customRetentionPolicy;
            // This must happen before the three-argument constructor body runs, because that body
            // reads Repository to build the default snapshot policy.
            SetRepository(RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings));
            retentionPolicySettings = CommonRetentionPolicySettingsFactory.CreateSettings(settings.CommonSettings.AuditArchive);
            this.repositoryRetentionPolicy = repositoryRetentionPolicy;
        }

        /// <summary>
        /// For policies that hand in no snapshot policy (006's ActiveDirectoryRetentionPolicy): the
        /// snapshots of the short-term repository are kept for its short-term period.
        /// </summary>
        protected CommonRetentionPolicy(ActiveDirectoryCommonSettings settings, ILogger logger, IRetentionPolicyByDays customRetentionPolicy)
            : this(settings, logger, customRetentionPolicy, null)
        {
            // Runs after the chained constructor, so it overwrites the null stored there.
            // Repository and retentionPolicySettings are already set at this point.
            this.repositoryRetentionPolicy = new RepositoryRetentionPolicy(Repository, retentionPolicySettings.StaRetentionPeriod);
        }

        /// <summary>
        /// Virtual so that a subclass can redirect the retention helpers, which read Repository
        /// rather than the field.
        /// </summary>
        protected virtual Repository Repository
        {
            get { return repository; }
        }
        
        #region Repository

        private  void SetRepository(Repository a)
        {
            repository = a;
        }

        #endregion

        #region IRetentionPolicy Members

        public virtual void PerformRetention()
        {
            Trace.TraceInformation(Properties.Resources.STR_CommonRetentionPolicy_PerformRetention_Start);

            // Its failure only writes a trace warning; nothing is sent to the logger.
            PerformSnapshotsRetention();

            if (adCommonSettings.AuditSystemCommonSettings.Membership)
            {
                // The current membership database is archived before its history is cleared, and
                // only then are archived databases older than the short-term cut-off removed. Each
                // of the three calls has its own try/catch.
                PerformMembershipRetention();
                ClearMembershipHistory();
                PerformArchivedMembershipRetention();
            }

            if (adCommonSettings.AuditSystemCommonSettings.Logon)
            {
                PerformLogonRetention();
            }

            customRetentionPolicy?.PerformRetention(retentionPolicySettings.StaRetentionPeriod);

            Trace.TraceInformation(Properties.Resources.STR_CommonRetentionPolicy_PerformRetention_Complete);
        }

        #endregion

        /// <summary>
        /// Merges the short-term AAL snapshot files for the scope. A failure is reported as an
        /// error through the logger and the trace, and is not rethrown.
        /// </summary>
        protected void MergeAalFiles()
        {
            try
            {
                var staAalFilesRetentionPolicy = new AALSnapshotMergeRetentionPolicy(adCommonSettings.ScopeSettings.Name, Repository.ShortTermArchivePath);
                staAalFilesRetentionPolicy.PerformRetention();
            }
            catch (Exception ex)
            {
                this.LogError(Properties.Resources.STR_CommonRetentionPolicy_MergeAalFiles_FailedWithException, ex);
            }
        }

        /// <summary>
        /// Deletes AAL snapshot files older than the short-term period for the scope. Unlike the
        /// other steps, it is public and is not called from PerformRetention.
        /// </summary>
        public void DeleteAalFiles()
        {
            try
            {
                var staAalFilesRetentionPolicy = new AALSnapshotRetentionPolicy(adCommonSettings.ScopeSettings.Name, Repository.ShortTermArchivePath, retentionPolicySettings.StaRetentionPeriod);
                staAalFilesRetentionPolicy.PerformRetention();
            }
            catch (Exception ex)
            {
                this.LogError(Properties.Resources.CommonRetentionPolicy_DeleteAalFiles_Retention_aborted_due_to_error, ex);
            }
        }

        private void PerformSnapshotsRetention()
        {
            try
            {
                repositoryRetentionPolicy.PerformRetention();
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(Properties.Resources.CommonRetentionPolicy_PerformSnapshotsRetention_Sta_retention_for_snapshots_faield_with_exception, ex);
            }
        }

        private void PerformMembershipRetention()
        {
            try
            {
                // The archive is stamped with the time of the shared Active Directory snapshot
                // held in the SuperSettings singleton.
                GetAuditArchive().Membership.ArchiveCurrentMembershipDatabase(Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(Properties.Resources.STR_CommonRetentionPolicy_PerformMembershipRetention_Faield_with_exception, ex);
            }
        }

        private void ClearMembershipHistory()
        {
            try
            {
                // The membership flag is passed through as is; DatabaseFilesRetentionPolicy also
                // proceeds when a registry nested-groups value equals 1.
                DatabaseFilesRetentionPolicy.ClearMembershipHistory(adCommonSettings.ScopeSettings.Name, adCommonSettings.AuditSystemCommonSettings.Membership, GetAuditArchive().Membership.CurrentMembershipDatabase, adCommonSettings.ScopeSettings.AccountInfo);
            }
            catch (Exception ex)
            {
                LogWarning(Properties.Resources.STR_ERROR_CLEAR_MEMBRESHIP_HISTORY, ex);
            }
        }

        private void PerformArchivedMembershipRetention()
        {            
            try
            {
                // The cut-off is built by RetentionHelper from the short-term period and the
                // current UTC time.
                DateTime retentionDate = RetentionHelper.CreateRetentionDate(retentionPolicySettings.StaRetentionPeriod, DateTime.UtcNow);
                GetAuditArchive().Membership.RetainArchivedDatabases(retentionDate);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(Properties.Resources.COMMON_RETENTION_POLICY_PERFORM_ARCHIVED_MEMBERSHIP_RETENTION_FAILED_WITH_EXCEPTION, ex);
            }
        }

        /// <summary>
        /// The list always includes the policy for this repository, plus one for the root domain
        /// repository when TaskInfo carries one, so it has one or two entries.
        /// </summary>
        private IEnumerable<IRetentionPolicy> GetLogonRetentionPolicies()
        {
            var logonEventsPolicies = new List<IRetentionPolicy>
                                                      {
                                                          new LogonRetentionPolicy(Repository)
                                                      };

            if (adCommonSettings.TaskInfo.RootDomainRepository != null)
            {
                logonEventsPolicies.Add(new LogonRetentionPolicy(adCommonSettings.TaskInfo.RootDomainRepository));
            }

            return logonEventsPolicies;
        }

        private void PerformLogonRetention()
        {            
            Trace.TraceInformation("Execute retention policy for logons");

            // Each policy has its own try/catch, so a failure in the first one does not skip the
            // root domain one.
            foreach (IRetentionPolicy policy in GetLogonRetentionPolicies())
            {
                try
                {
                    policy.PerformRetention();
                }
                catch (Exception ex)
                {
                    LogWarning(Properties.Resources.STR_ERROR_CLEAR_MEMBRESHIP_HISTORY, ex);
                }
            }

            Trace.TraceInformation("Execute retention policy for logons complete");
        }

        /// <summary>
        /// The format string receives the exception message as its {0} argument. The record goes to
        /// the logger as a Warning under the scope name, and the full exception text goes to the
        /// trace.
        /// </summary>
        protected void LogWarning(string warning, Exception ex)
        {
            string message = string.Format(warning, ex.Message);

            logger.LogRecord(new ServiceRecord(message, adCommonSettings.ScopeSettings.Name, Status.Warning,
                ChangeProviderType.Agent.ToString()));
            Trace.TraceError(warning, ex.ToString());
        }

        /// <summary>
        /// Works like LogWarning but records Status.Failure.
        /// </summary>
        protected void LogError(string error, Exception ex)
        {
            string message = string.Format(error, ex.Message);

            logger.LogRecord(new ServiceRecord(message, adCommonSettings.ScopeSettings.Name, Status.Failure,
                ChangeProviderType.Agent.ToString()));

            Trace.TraceWarning(error, ex.ToString());
        }

        #region Common Maintenance

        /// <summary>
        /// Removes the AD report dump file and the alert dump file from the given repository's
        /// real-time directory.
        /// </summary>
        protected void RealTimeDirectoryMaintenance(Repository repository)
        {
            FileHelper.DeleteFileSafe(Path.Combine(repository.RealTimeDirectory,UntranslatableRes.AdReportDumpFileName));
            FileHelper.DeleteFileSafe(StringFunctions.MakeAlertDumpFileName(repository.RealTimeDirectory));
        }

        /// <summary>
        /// Moves the current directory-sync dump file, within the same directory, to a file name
        /// built from the current UTC time.
        /// </summary>
        protected void RealTimeChangesDirectoryMaintenance(Repository repository)
        {
            var currentPathToFile = Path.Combine(repository.RealTimeChangesDirectory, DirectorySynchronization.DirSyncChangesManager.DumpFileName);
            var newFilePath = Path.Combine(repository.RealTimeChangesDirectory, DirectorySynchronization.DirSyncChangesManager.ConstructFileName(DateTime.UtcNow));

            FileHelper.MoveFileSafe(currentPathToFile, newFilePath);
        }

        protected void MergeSecurityLogEventFiles()
        {
            try
            {
                // Both ends start at MinValue and are filled by GetSnapshotsDateTime from the base
                // directory before the small dumps are processed.
                var startDateTime = DateTime.MinValue;
                var endDateTime = DateTime.MinValue;
                FileFunctions.GetSnapshotsDateTime(Repository.BaseDirectory, out startDateTime, out endDateTime);

                SmallDumpManager.ProcessSmallDumps(
                    adCommonSettings.ScopeSettings.Name,
                    Repository.BaseDirectory,
                    endDateTime,
                    startDateTime);
            }
            catch (Exception ex)
            {
                // Failures here reach only the trace, not the logger.
                Trace.TraceError("Security Snapshot Merge failure with exception: {0}", ex.ToString());
            }
        }

        #endregion// Common Maintenance
    }
}
