/*
 * Moves a batch of changes from a change handler into a typed buffer, then empties the change
 * storage. Incoming changes are cast to T, dropped when the optional filter rejects them,
 * optionally sorted, written to the buffer in one call, and only then is the storage cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;

namespace Ellavan.ADA.Workflow
{
    public class TransactionHandler<T> : ChangeHandler where T : IChange
    {
        private IBuffer<T> buffer;
        private IChangeStorage<T> changeStorage;
        private Func<T, bool> filter;
        private Comparison<T> comparison;

        public TransactionHandler(IBuffer<T> buffer, IChangeStorage<T> changeStorage, 
                Func<T, bool> filter = null, Comparison<T> comparison = null) 
            : base()
        {
            this.buffer = buffer;
            this.changeStorage = changeStorage;
            this.filter = filter;
            this.comparison = comparison;
        }

        protected override void ProcessCore(IEnumerable<IChange> changes)
        {
            Trace.TraceInformation("Workflow.TransactionHandler.ProcessCore");
            // A null or empty batch returns before the buffer or storage is touched, so storage is
            // not cleared in that case.
            if (changes == null || !changes.Any())
            {
                Trace.TraceInformation("Updates list is empty, returning.");
                return;
            }

            Trace.TraceInformation("Received updates: {0}", changes.Count());

            List<T> changesList = new List<T>();

            foreach (IChange i in changes)
            {
                // An item that is not a T makes this cast throw, which aborts the batch before
                // anything is written or cleared.
                T change = (T)i;

                if (filter != null && !filter(change))
                    continue;

                changesList.Add(change);
            }

            // With no comparison, buffer order is arrival order minus filtered items. For example,
            // five changes with two rejected write three, in their original order.
            if (comparison != null)
                changesList.Sort(comparison);

            this.buffer.Write(changesList);
            Trace.TraceInformation("All updates added to the queue.");
            Trace.TraceInformation("Update queue size: {0}", this.buffer.Count());

            // Storage is cleared only after Write returns. Even when the filter rejects every
            // change, an empty list is written and storage is still cleared.
            this.changeStorage.Clear();

            Trace.TraceInformation("Workflow.TransactionHandler.ProcessCore done.");
        }
    }
}
