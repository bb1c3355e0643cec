/*
 * Wraps an enumerator of Exchange objects so that the snapshot processor turns each item into a
 * collection of HierarchicalData when it is read. Moving, resetting and disposing pass straight
 * through to the wrapped enumerator.
 */
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.ExchangeOnline.Common;
using Ellavan.O365.ExchangeOnline.Resources;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    class HierarchicalDataEnumerator<T> : IEnumerator<ICollection<HierarchicalData>>
        where T : ADA.ExchangeServer.PSExchangeObject
    {

        IEnumerator<T> inner;
        ISnapshotToDbProcessor processor;

        public HierarchicalDataEnumerator(ISnapshotToDbProcessor processor, IEnumerator<T> inner)
        {
            this.inner = inner;
            this.processor = processor;
        }

        public void Dispose()
        {
            this.inner.Dispose();
        }

        public bool MoveNext()
        {
            return this.inner.MoveNext();
        }

        public void Reset()
        {
            this.inner.Reset();
        }

        public ICollection<HierarchicalData> Current
        {
            get
            {
                // Conversion runs on every read of Current, so reading it twice calls CreateData
                // twice; a null item yields null and never reaches the processor.
                var current = this.inner.Current;
                if (current != null)
                {
                    return processor.CreateData(this.inner.Current);
                }
                return null;
            }
        }

        object IEnumerator.Current
        {
            get { return this.Current; } 
        }

    }
}
