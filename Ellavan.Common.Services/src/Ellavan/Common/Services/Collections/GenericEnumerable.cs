/*
 * Lazy converting sequence: each enumeration opens a new enumerator on the source and wraps it in
 * a GenericEnumerator, so the source is walked again every time and nothing is cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.Common.Services.Collections
{
    public class GenericEnumerable<T, TR> : IEnumerable<TR>
    {
        private readonly IEnumerable<T> _inner;
        private readonly Func<T, TR> _convert;

        public GenericEnumerable(IEnumerable<T> items, Func<T, TR> convertFunc)
        {
            _inner = items;
            _convert = convertFunc;
        }

        public IEnumerator<TR> GetEnumerator()
        {
            return new GenericEnumerator<T, TR>(_inner.GetEnumerator(), _convert);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
