/*
 * Extends the common retention policy for Active Directory by pointing it at the Active Directory
 * audit archive. It also runs directory maintenance and audit file deletion and merging before the
 * shared retention steps.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.Common.Repository;
using System;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Resources;

namespace Ellavan.ADA.ActiveDirectory
{
    public sealed class ActiveDirectoryRetentionPolicy : CommonRetentionPolicy
    {
        private readonly ActiveDirectoryCommonSettings settings;

        public ActiveDirectoryRetentionPolicy(ActiveDirectoryCommonSettings settings, ILogger logger, IRetentionPolicyByDays customRetentionPolicy)
            : base(settings, logger, customRetentionPolicy)
        {
            this.settings = settings;
        }

        protected override AuditArchive GetAuditArchive()
        {
            return this.Repository.ActiveDirectoryAuditArchive;
        }

        public override void PerformRetention()
        {
            // Any exception is only traced, so a failure in one step skips every later step, base
            // retention included, and never reaches the caller.
            try
            {
                RealTimeDirectoryMaintenance(this.Repository);
                RealTimeChangesDirectoryMaintenance(this.Repository);
                DeleteAalFiles();
                MergeAalFiles();
                MergeSecurityLogEventFiles();
                base.PerformRetention();
            }
            catch (Exception e)
            {
                Trace.TraceInformation(UntranslatableRes.ErrorFormat, e.ToString());
            }
        }
    }
}
