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
                // Records are kept newest first, so a repeat is measured against the latest
                // written sighting, not the first.
                _records.Insert(0, record);
                return false;
            }

            // For example, a repeat 59 minutes later is suppressed (true), and one 61 minutes
            // later is not. A negative difference also counts as suppressed.
            if ((record.Registered - similarItem.Registered) < new TimeSpan(1, 0, 0))
                return true;

            // A repeat that passes is written, so it becomes the sighting later repeats are
            // measured against, as the stored records are on the next start.
            _records.Remove(similarItem);
            _records.Insert(0, record);
            return false;

        }
    }
}
