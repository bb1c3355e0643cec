/*
 * Runs retention for the group policy audit archive. Snapshot retention of the given repository
 * uses the short-term archive period read from the common archive settings, and PerformRetention
 * does group-policy-specific maintenance before the shared base retention.
 */
using System.Diagnostics;
using Ellavan.ADA.Common.Repository;

namespace Ellavan.ADA.GroupPolicy
{
    internal class GroupPolicyRetentionPolicy : CommonRetentionPolicy
    {
        /// <summary>The snapshots of the given repository are kept for the short-term archive period.</summary>
        public GroupPolicyRetentionPolicy(Ellavan.ADA.Common.ActiveDirectoryCommonSettings settings, Ellavan.Auditing.Services.EllavanLogging.ILogger logger,
            IRetentionPolicyByDays customRetentionPolicy, Repository repository)
            : base(settings, logger, customRetentionPolicy,
                new RepositoryRetentionPolicy(repository, Ellavan.ADA.Common.Settings.CommonRetentionPolicySettingsFactory.CreateSettings(settings.CommonSettings.AuditArchive).StaRetentionPeriod))
        {
        }

        protected override AuditArchive GetAuditArchive()
        {
            return Repository.GroupPolicyAuditArchive;
        }

        /// <summary>
        /// Real-time directory maintenance, real-time changes maintenance and security log merging
        /// run before base retention. Any exception is only traced and swallowed, so a failure in
        /// an early step also skips every later step, base retention included.
        /// </summary>
        public override void PerformRetention()
        {
            try
            {
                RealTimeDirectoryMaintenance(Repository);
                RealTimeChangesDirectoryMaintenance(Repository);

                MergeSecurityLogEventFiles();

                base.PerformRetention();
            }
            catch (System.Exception ex)
            {
                Trace.TraceInformation("Exception occurred while performing retention: {0}", ex);
            }
        }
    }
}
