/*
 * Pass-through filter: no single item is filtered out, and the sequence overload returns a new
 * list copy of its input.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Auditing.Services
{
    public class FilterStub<T> : IFilter<T>, IDisposable
    {
        public bool Filter(T item)
        {
            return false;
        }

        public IEnumerable<T> Filter(IEnumerable<T> items)
        {
            List<T> objList = new List<T>(items);
            return objList;
        }

        public void Dispose()
        {
        }
    }
}
