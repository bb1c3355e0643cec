using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.Auditing.Services.EllavanLogging
{
    /// <summary>
    /// Decides whether a record should be suppressed because an identical message was seen less
    /// than an hour earlier.
    /// </summary>
    public class SmartServiceRecordFilter
    {
        private List<ServiceRecord> _records;
        private readonly Func<IEnumerable<ServiceRecord>> _recordLazyReader;

        public SmartServiceRecordFilter(
            Func<IEnumerable<ServiceRecord>> recordLazyReader)
        {
            _recordLazyReader = recordLazyReader;
        }

        public bool Filter(ServiceRecord record)
        {
            // The reader is called only once, on the first Filter call; later records are tracked
            // in memory only.
            if (_records == null)
            {
                Trace.TraceInformation("SmartServiceRecordFilter: Lazy reading existing service records...");
                _records = new List<ServiceRecord>();

                var items = _recordLazyReader();
                // Newest first, so the match found below is the most recent record with that
                // message.
                _records.AddRange(items.OrderByDescending(item => item.Registered));
                Trace.TraceInformation("SmartServiceRecordFilter: Read {0} items", _records.Count);
            }

            // Message match is ordinal and case-sensitive; a null Message on a stored record
            // throws here.
            var similarItem = _records.FirstOrDefault(item => item.Message.Equals(record.Message));
            if (similarItem == null)
            {
                // Only new messages are remembered, so a repeat is always measured against the
                // first sighting, not the latest.
                _records.Add(record);
                return false;
            }

            // For example, a repeat 59 minutes later is suppressed (true), and one 61 minutes
            // later is not. A negative difference also counts as suppressed.
            return (record.Registered - similarItem.Registered) < new TimeSpan(1, 0, 0);

        }
    }
}
