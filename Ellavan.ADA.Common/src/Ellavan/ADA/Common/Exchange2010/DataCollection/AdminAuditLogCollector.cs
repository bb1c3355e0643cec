/*
 * Collects admin audit log data by asking an AAL snapshot whether a new snapshot is due and, if it
 * is, saving one from the servers found for the task's domain. Any exception in this process is
 * caught, traced and reported as a failed-collection service record, so it never reaches the
 * caller.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.ErrorHandlers;
using Ellavan.ADA.Common.Logging;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.Common.Resources;

namespace Ellavan.ADA.Common.Exchange2010.DataCollection
{
    public class AdminAuditLogCollector : IEventCollector
    {
        private CTaskInfo taskInfo;
        private readonly ILogger logger;

        public AdminAuditLogCollector(CTaskInfo taskInfo, ILogger logger)
        {
            this.taskInfo = taskInfo;
            this.logger = logger;
        }

        public void CollectEvents()
        {
            Trace.TraceInformation("Admin audit log collector started.");

            try
            {
                // Errors raised while the snapshot works go to the logger through this adapter,
                // filtered by AALErrorFilter.
                var aalErrorHandler = new AalErrorsLoggerAdapter(
                    taskInfo.DomainName, this.logger, new AALErrorFilter());

                var collector = 
                    new AALSnapshot(this.taskInfo, aalErrorHandler);
                
                if (collector.IsNeedToSaveSnapshot())
                {
                    Trace.TraceInformation("Snapshot of AAL data for {0} needs to be saved");

                    // The check runs only when a snapshot is due, so a run with nothing to save
                    // does not need PowerShell 2.
                    EcrPowerShell.ThrowExceptionIfPowerShell2IsNotInstalled();

                    IErrorHandler<ServiceRecord> errorHandler = new CommonLoggerAdapter(this.logger, new AALErrorFilter());
                    // The server list is built with a second error handler that reports through
                    // the same logger.
                    collector.SaveSnapshot(AALSnapshotServerManager.GetAALSnapshotServers(taskInfo, errorHandler), true);

                    Trace.TraceInformation("Admin audit log collector finished.");
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(EllavanLoggingRecords.AdminAuditLogCollectFailed + ". Exception: " + e);
                
                string message = string.Format(
                    EllavanLoggingRecords.AdminAuditLogCollectFailed, e.Message);

                // One record is built and logged twice: first under the Exchange servers source,
                // then, after its Source is changed, under Active Directory, so the failure
                // appears for both providers.
                ServiceRecord rec = new ServiceRecord(
                   message,
                   taskInfo.DomainName,
                   Status.Fail,
                   ProductModule.AdministrativeLogEventCollection.ToString(),
                   ChangeProviderType.ExchangeServers.ToString());

                this.logger.LogRecord(rec);

                rec.Source = ChangeProviderType.ActiveDirectory.ToString();

                this.logger.LogRecord(rec);
            }

            Trace.TraceInformation("Admin audit log collector finished.");
        }
    }
}
