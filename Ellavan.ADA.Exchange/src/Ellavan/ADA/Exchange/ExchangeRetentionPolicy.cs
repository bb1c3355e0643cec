/*
 * Applies retention to the Exchange audit archive. It reuses the common policy, picks the Exchange
 * archive from the repository, and deletes AAL files first.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Exchange
{
    internal sealed class ExchangeRetentionPolicy : CommonRetentionPolicy
    {
        // As 006's ActiveDirectoryRetentionPolicy: the base builds the repository from the settings.
        public ExchangeRetentionPolicy(ActiveDirectoryCommonSettings settings, ILogger logger, IRetentionPolicyByDays customRetentionPolicy)
            : base(settings, logger, customRetentionPolicy)
        {
        }

        protected override AuditArchive GetAuditArchive()
        {
            return Repository.ExchangeAuditArchive;
        }

        public override void PerformRetention()
        {
            try
            {
                // If AAL file deletion throws, base retention is skipped for this run.
                DeleteAalFiles();

                base.PerformRetention();
            }
            catch (Exception ex)
            {
                // Failures are only traced at information level and never rethrown, so the caller
                // does not see them.
                Trace.TraceInformation("Failed to perform retention {0}", ex);
            }
        }
    }
}
