using System;
using System.Diagnostics;
using Ellavan.ADA.Common.Repository;

namespace Ellavan.ADA.Exchange
{
    internal sealed class ExchangeRetentionPolicy : CommonRetentionPolicy
    {
        protected override AuditArchive GetAuditArchive()
        {
            return Repository.ExchangeAuditArchive;
        }

        /// <summary>
        /// AAL files are deleted before the base retention; any failure is only traced, so
        /// retention errors never reach the caller.
        /// </summary>
        public override void PerformRetention()
        {
            try
            {
                DeleteAalFiles();

                base.PerformRetention();
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Failed to perform retention {0}", ex);
            }
        }
    }
}
