/*
 * Logger facade that sends record writing and reading to the record logger, and start, stop and
 * status calls to the collector event logger.
 */
using System.Collections.Generic;

using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{
    public class CombinedEventLogger : ICollectorEventLogger, ILogger, ILoggerReader
    {
        private readonly ICollectorEventLogger ellavanLogger;
        private readonly ILogger logger;

        public CombinedEventLogger(ICollectorEventLogger ellavanLogger, ILogger logger)
        {
            this.ellavanLogger = ellavanLogger;
            this.logger = logger;
        }

        /// <summary>
        /// The record logger must also implement ILoggerReader; otherwise both GetRecords overloads
        /// throw InvalidCastException.
        /// </summary>
        public IEnumerable<ServiceRecord> GetRecords(System.Func<ServiceRecord, bool> filter)
        {
            return ((ILoggerReader)logger).GetRecords(filter);
        }

        public IEnumerable<ServiceRecord> GetRecords()
        {
            return ((ILoggerReader)logger).GetRecords();
        }

        public void LogRecord(ServiceRecord record)
        {
            logger.LogRecord(record);
        }

        /// <summary>
        /// Logs each record separately through LogRecord, in enumeration order; nothing goes to the
        /// collector logger.
        /// </summary>
        public void LogRecords(IEnumerable<ServiceRecord> records)
        {
            foreach (var record in records)
                logger.LogRecord(record);
        }

        /// <summary>
        /// Lifecycle and status calls go only to the collector event logger, never to the record
        /// logger.
        /// </summary>
        public void LogStart()
        {
            ellavanLogger.LogStart();
        }

        public void LogStop()
        {
            ellavanLogger.LogStop();
        }

        public void UpdateStatus(Status ServiceRecordStatus)
        {
            ellavanLogger.UpdateStatus(ServiceRecordStatus);
        }
    }
}
