/*
 * Writes audit changes to a buffer as one batch. A null or empty input returns at once. Items that
 * are not ADChangeElem are dropped, and each item kept is flagged IsUploaded. The kept items are
 * sorted newest first by their when field and then written with a single Write call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.Resources;

namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// The handler puts a list of changes to a buffer (emulates data log transaction).
    /// </summary>
    public class RealTimeTransactionHandler : IChangeHandler
    {
        private IBuffer<ADChangeElem> _buffer;
        public RealTimeTransactionHandler(IBuffer<ADChangeElem> buffer)
        {
            _buffer = buffer;
        }

        public void Process(IEnumerable<IChange> changes)
        {
            if (changes == null || !changes.Any()) return;

            Trace.TraceInformation(UntranslatableRes.BufferingData);

            List<ADChangeElem> sorted = new List<ADChangeElem>();
            foreach (IChange change in changes)
            {
                ADChangeElem adChange = change as ADChangeElem;
                if (adChange == null) continue;
                // The flag is set on the caller's own objects, and it is set before the write
                // takes place.
                adChange.IsUploaded = true;
                sorted.Add(adChange);
            }
            Trace.TraceInformation(UntranslatableRes.BufferWriteTransactionBegin, sorted.Count);
            // An input that holds only other change types reaches this point with an empty list,
            // so the write is skipped.
            if (CollectionChecks.ListHasItems(sorted))
            {
                // Comparing second to first gives descending order. For example, the times 10:00,
                // 12:00 and 11:00 become 12:00, 11:00 and 10:00.
                sorted.Sort((first, second) => second.when.CompareTo(first.when));
                _buffer.Write(sorted);
            }
            Trace.TraceInformation(UntranslatableRes.BufferWriteTransactionEnd);
        }
    }
}
