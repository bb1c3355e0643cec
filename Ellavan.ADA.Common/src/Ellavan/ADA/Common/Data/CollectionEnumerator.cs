/*
 * Adapts a non-generic IEnumerator to IEnumerator<T> by forwarding MoveNext, Reset and Current to
 * the wrapped enumerator, casting each element to T only on the typed Current.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Data
{
    public class CollectionEnumerator<T> : IEnumerator<T>, System.IDisposable, System.Collections.IEnumerator
    {
        System.Collections.IEnumerator dci;

        public CollectionEnumerator(System.Collections.IEnumerator enumerator)
        {
            dci = enumerator;
        }

        public T Current
        {
            get
            {
                // The cast throws InvalidCastException when an element is not a T; the non-generic
                // Current below returns the same element uncast.
                return (T)dci.Current;
            }
        }

        public void Dispose()
        {
            // Dispose only drops the reference, so any later member call throws
            // NullReferenceException.
            dci = null;
        }

        object System.Collections.IEnumerator.Current
        {
            get
            {
                return dci.Current;
            }
        }

        public bool MoveNext()
        {
            return dci.MoveNext();
        }

        public void Reset()
        {
            dci.Reset();
        }
    }
}
