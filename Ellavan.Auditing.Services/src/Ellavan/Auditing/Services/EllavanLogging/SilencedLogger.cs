/*
 * Wraps another logger and passes every written record to it, but both read methods return a new
 * empty list, so readers never see records and the filter is never called.
 */
using System.Collections.Generic;

namespace Ellavan.Auditing.Services.EllavanLogging
{
    public class SilencedLogger : ILogger, ILoggerReader
    {
        private readonly ILogger _innerLogger;

        public SilencedLogger(ILogger innerloger) => _innerLogger = innerloger;

        public void LogRecord(ServiceRecord record) => _innerLogger.LogRecord(record);

        public IEnumerable<ServiceRecord> GetRecords() => new List<ServiceRecord>();

        public IEnumerable<ServiceRecord> GetRecords(System.Func<ServiceRecord, bool> filter) => new List<ServiceRecord>();
    }
}
