/*
 * Prepares stored change-summary report data for an email report and wraps it so that disposal can
 * delete it. BuildReport opens the report for the parameters' ReportTime under DataPath and throws
 * if that report does not exist. It then merges unreported event files from the given writers into
 * the report, deletes the event files that step returns, and wraps the report. GetReport only
 * looks up and wraps the report, with no existence check and no merge. MakeReport picks what
 * disposing the wrapper does.
 */
namespace Ellavan.O365.Spa.Core.Reports.Email
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core.Logging;
    using Ellavan.Spa.Common.Core.Reports;
    using Ellavan.Spa.Common.Core.Tasks;
    using Ellavan.Spa.Common.Data;

    public class EmailReportDataBuilder
    {
        private readonly IDataSetWriter<LogEventInfo> logWriter;
        private readonly CancellationToken cancellationToken;
        private readonly ILogEventFactory logEventFactory;

        public EmailReportDataBuilder(IDataSetWriter<LogEventInfo> logWriter, CancellationToken cancellationToken, ILogEventFactory logEventFactory)
        {
            this.logWriter = logWriter;
            this.cancellationToken = cancellationToken;
            this.logEventFactory = logEventFactory;
        }

        public CustomResourceWrapper<IReportDataItem<string, AuditRecord, long>> BuildReport(IEnumerable<IFileEventWriter> eventWriters, ChangeSummaryReportParameters changeSummaryParameters, bool autoDelete = false)
        {
            var reportDataMenager = new ReportDataManager(changeSummaryParameters.DataPath);
            var reportHolder = reportDataMenager.GetReport(changeSummaryParameters.ReportTime);
            // The exception message is formatted with the requested ReportTime, so the failure
            // names which report was missing.
            if (!reportHolder.Exists)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(977372772), changeSummaryParameters.ReportTime));
            }

            // The report holder serves as the file storage target. The helper can return null,
            // which the next check handles.
            var eventFilesToDelete = this.AddToReportAndGetEventFilesToDelete(reportDataMenager, reportHolder, eventWriters);

            if (eventFilesToDelete != null)
            {
                // Event files are deleted only after the merge step has run, so their events are
                // already in the report. A null set means there is nothing to delete.
                eventFilesToDelete.ForEach(this.DeleteEventFile);
            }

            return MakeReport(reportHolder, reportDataMenager, logWriter, logEventFactory, autoDelete);
        }

        /// <summary>
        /// Unlike BuildReport, this skips the Exists check and the merge of pending events. The
        /// caller gets a wrapper even for a report that is not on disk.
        /// </summary>
        public static CustomResourceWrapper<IReportDataItem<string, AuditRecord, long>> GetReport(ChangeSummaryReportParameters changeSummaryParameters, IDataSetWriter<LogEventInfo> logWriter, IDeleteRepoTempLogEventFactory logEventFactory, bool autoDelete = false)
        {
            var reportDataMenager = new ReportDataManager(changeSummaryParameters.DataPath);
            var report = reportDataMenager.GetReport(changeSummaryParameters.ReportTime);
            return MakeReport(report, reportDataMenager, logWriter, logEventFactory, autoDelete);
        }

        private static CustomResourceWrapper<IReportDataItem<string, AuditRecord, long>> MakeReport(ReportDataItemHolder<string, AuditRecord, long> report, ReportDataManager reportDataManager, IDataSetWriter<LogEventInfo> logWriter, IDeleteRepoTempLogEventFactory logEventFactory, bool autoDelete)
        {
            // With autoDelete, the lambda captures the ReportDataManager, so disposing the wrapper
            // deletes the report data. Deletion happens only when disposing is true and the
            // wrapped object is a ReportDataItemHolder. Failures go to the log writer instead of
            // being thrown.
            if (autoDelete)
            {
                return new CustomResourceWrapper<IReportDataItem<string, AuditRecord, long>>(report,
                    (r, disposing) => {
                        if (disposing)
                        {
                            var holder = r as ReportDataItemHolder<string, AuditRecord, long>;
                            if (holder != null)
                            {
                                ReportUtils.DeleteReportNoThrow(() => reportDataManager.DeleteReport(holder), logWriter, logEventFactory);
                            }
                        }
                    });
            }

            // Without autoDelete, disposal leaves the report data in place.
            return new CustomResourceWrapper<IReportDataItem<string, AuditRecord, long>>(report, Ellavan.Spa.Common.Utils.NoDisposeStrategy);
        }

        private HashSet<string> AddToReportAndGetEventFilesToDelete(ReportDataManager reportDataManager, IFileStorage source, IEnumerable<IFileEventWriter> eventWriters)
        {
            // GetUnreportedEventsFile is passed as a method group, so the helper decides when to
            // ask the manager for the file. The cancellation token is forwarded so the merge can
            // be stopped.
            return ReportUtils.AddUnreportedEventsFileNoThrow(reportDataManager.GetUnreportedEventsFile, source, eventWriters, this.logWriter, this.logEventFactory, this.cancellationToken);
        }

        private void DeleteEventFile(string file)
        {
            // Deletion outcome is reported through this builder's log writer and log event
            // factory.
            Ellavan.Spa.Common.Core.Reports.ReportUtils.DeleteEventFile(file, logWriter, logEventFactory);
        }
    }
}
