using System;
using System.Collections.Generic;

namespace Ellavan.Auditing.Services.EllavanLogging
{
    /// <summary>
    /// Missing from this assembly; written in the shape of 011's Ellavan.ADA.Common.Logging
    /// FilteringLogger for 102's callers (which can't reference 011). A record for which the
    /// filter returns true is dropped; the others go to the wrapped logger.
    /// </summary>
    public class FilteringLogger : ILogger, ILoggerReader
    {
        readonly ILogger logger;
        readonly Func<ServiceRecord, bool> isFiltered;

        public FilteringLogger(Func<ServiceRecord, bool> filter, ILogger logger)
        {
            this.logger = logger;
            this.isFiltered = filter;
        }

        public void LogRecord(ServiceRecord record)
        {
            if (!isFiltered(record))
            {
                logger.LogRecord(record);
            }
        }

        public IEnumerable<ServiceRecord> GetRecords()
        {
            return GetRecords(record => true);
        }

        /// <summary>
        /// Reading requires the wrapped logger to also implement ILoggerReader; otherwise the cast
        /// throws InvalidCastException.
        /// </summary>
        public IEnumerable<ServiceRecord> GetRecords(Func<ServiceRecord, bool> filter)
        {
            return ((ILoggerReader)logger).GetRecords(filter);
        }
    }
}
