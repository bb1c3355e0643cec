/*
 * Wraps a source enumerator and converts an item each time Current is read, calling the converter
 * on every read. Dispose also disposes the wrapped enumerator, and Reset is not supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.Common.Services.Collections
{
    public class GenericEnumerator<T, TR> : IEnumerator<TR>
    {
        private readonly Func<T, TR> _convert;
        private IEnumerator<T> _inner;

        public GenericEnumerator(IEnumerator<T> items, Func<T, TR> convertFunc)
        {
            _inner = items;
            _convert = convertFunc;
        }

        public void Dispose()
        {
            _inner?.Dispose();
            _inner = null;
        }

        public bool MoveNext()
        {
            return _inner.MoveNext();
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        public TR Current => _convert(_inner.Current);

        object IEnumerator.Current => Current;
    }
}
