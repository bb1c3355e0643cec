/*
 * Lets foreach pull items from an ICollectionReader: MoveNext checks EndOfStorage and, if not at
 * the end, takes the next item from ReadItem. Every enumerator works on the same reader, so a
 * second enumeration continues from where the reader stands unless Reset, which is passed on to
 * the reader, is called. Dispose does nothing and leaves the reader open.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.Common.Services.IO
{
    public class CollectionReaderEnumerable<T> : IEnumerable<T>
    {
        private readonly ICollectionReader<T> _collectionReader;

        public CollectionReaderEnumerable(ICollectionReader<T> collectionReader)
        {
            _collectionReader = collectionReader;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new ReaderEnumerator(_collectionReader);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private sealed class ReaderEnumerator : IEnumerator<T>
        {
            readonly ICollectionReader<T> _collectionReader;
            T _current;

            public ReaderEnumerator(ICollectionReader<T> collectionReader)
            {
                _collectionReader = collectionReader;
            }

            public bool MoveNext()
            {
                // At the end MoveNext returns false and Current keeps the last item read.
                bool eof = _collectionReader.EndOfStorage;
                if (!eof)
                    SetCurrent(_collectionReader.ReadItem());
                return !eof;
            }

            public void Reset()
            {
                _collectionReader.Reset();
            }

            public T Current => _current;

            void SetCurrent(T value)
            {
                _current = value;
            }

            object IEnumerator.Current => Current;

            public void Dispose()
            {
            }
        }
    }
}
