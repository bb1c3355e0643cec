// Written from its callers (120 EmailReportDataBuilder): moving the unreported event files into a
// report and removing them, with failures written to the product's event log instead of thrown.
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Reports
{
    public static class ReportUtils
    {
        public static void DeleteReportNoThrow(Action deleteReport, IDataSetWriter<LogEventInfo> logWriter, IDeleteRepoTempLogEventFactory logEventFactory)
        {
            try
            {
                deleteReport();
            }
            catch (Exception ex)
            {
                logWriter.LogEvent(logEventFactory.CannotDeleteTemporaryDataEvent(ex.Message));
            }
        }

        /// <summary>
        /// Closes the event writers' current files, then copies every unreported event file into
        /// target. Returns the files copied (the caller deletes them), or null when the files could
        /// not be listed; a file that could not be copied is logged and left out.
        /// </summary>
        public static HashSet<string> AddUnreportedEventsFileNoThrow(Func<IEnumerable<string>> getUnreportedEventsFiles, IFileStorage target,
            IEnumerable<IFileEventWriter> eventWriters, IDataSetWriter<LogEventInfo> logWriter, ILogEventFactory logEventFactory, CancellationToken cancellationToken)
        {
            try
            {
                if (eventWriters != null)
                {
                    foreach (var eventWriter in eventWriters)
                        eventWriter.Close();
                }
                var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var file in getUnreportedEventsFiles())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        target.AddFile(file, false);
                        result.Add(file);
                    }
                    catch (Exception ex) when (!(ex is OperationCanceledException))
                    {
                        logWriter.LogEvent(logEventFactory.CannotCopyEventsFileToReportEvent(file, ex.Message));
                    }
                }
                return result;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                logWriter.LogEvent(logEventFactory.GetCopyEventsFileToReportUnexpectedError(ex.Message));
                return null;
            }
        }

        public static void DeleteEventFile(string file, IDataSetWriter<LogEventInfo> logWriter, ILogEventFactory logEventFactory)
        {
            try
            {
                FileUtils.DeleteFile(file, true);
            }
            catch (Exception ex)
            {
                logWriter.LogEvent(logEventFactory.CannotDeleteEventFileEvent(file, ex.Message));
            }
        }
    }
}
