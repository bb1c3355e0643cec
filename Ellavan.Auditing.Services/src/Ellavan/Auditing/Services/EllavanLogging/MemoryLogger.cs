using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Auditing.Services.EllavanLogging
{
    /// <summary>
    /// Missing from the tree; written from its caller (102's snapshot workflow configuration).
    /// Keeps the records in memory, in the order logged; reading returns a copy.
    /// </summary>
    public class MemoryLogger : ILogger, ILoggerReader
    {
        private readonly List<ServiceRecord> records = new List<ServiceRecord>();

        public void LogRecord(ServiceRecord record)
        {
            lock (records)
                records.Add(record);
        }

        public IEnumerable<ServiceRecord> GetRecords()
        {
            return GetRecords(record => true);
        }

        public IEnumerable<ServiceRecord> GetRecords(Func<ServiceRecord, bool> filter)
        {
            lock (records)
                return records.Where(filter).ToList();
        }
    }
}
