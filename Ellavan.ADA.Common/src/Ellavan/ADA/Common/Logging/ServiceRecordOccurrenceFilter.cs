/*
 * Reports true when a record's message already occurred less than an hour before it. The first
 * call loads every record from the supplied reader once, newest first, into a cache that later
 * calls search and extend.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{
    public class ServiceRecordOccurrenceFilter
    {
        private List<ServiceRecord> _records;

        private readonly Func<IEnumerable<ServiceRecord>> _recordLazyReader;

        public ServiceRecordOccurrenceFilter(Func<IEnumerable<ServiceRecord>> recordLazyReader)
        {
            _recordLazyReader = recordLazyReader;
        }

        public bool Filter(ServiceRecord record)
        {
            if (_records == null)
            {
                Trace.TraceInformation("ServiceRecordOccurrenceFilter: reading records...");
                _records = new List<ServiceRecord>();
                _records.AddRange(_recordLazyReader().OrderByDescending(r => r.Registered));
                Trace.TraceInformation(string.Format("ServiceRecordOccurrenceFilter: {0} records have been read", _records.Count));
            }

            var occurrence = _records.FirstOrDefault(r => r.Message.Equals(record.Message));

            if (occurrence == null)
            {
                _records.Add(record);
                return false;
            }

            // Example: a match registered at 10:00 and a record at 10:40 give 40 minutes, so true;
            // at 11:00 the span equals one hour and the result is false.
            return record.Registered - occurrence.Registered < new TimeSpan(1, 0, 0);
        }
    }
}
