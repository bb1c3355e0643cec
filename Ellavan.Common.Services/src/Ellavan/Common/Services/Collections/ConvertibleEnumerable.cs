/*
 * Provides live views that apply a converter to the items of an underlying sequence or list.
 * Nothing is copied: each read of Current or of an index calls the converter again, so results
 * follow later changes in the source. ConvertibleList hands out ConvertibleEnumerator instances
 * for enumeration. Removing and clearing act on the underlying list, while adding, inserting and
 * setting throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.Common.Services.Collections
{
    public class ConvertibleEnumerator<K, T> : IEnumerator<T>
    {
        private IEnumerable<K> _innerItems;
        private Func<K, T> _converter;
        private IEnumerator<K> _innerEnumerator;

        public ConvertibleEnumerator(IEnumerable<K> items, Func<K, T> converter)
        {
            _innerItems = items;
            _converter = converter;

            Reset();
        }

        public T Current => _converter(_innerEnumerator.Current);

        public void Dispose()
        {
            _innerItems = null;
        }

        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            return _innerEnumerator.MoveNext();
        }

        /// <summary>
        /// Starts over by asking the source for a fresh enumerator; the constructor relies on this
        /// too. It needs the source reference, which Dispose clears.
        /// </summary>
        public void Reset()
        {
            _innerEnumerator = _innerItems.GetEnumerator();
        }
    }

    public class ConvertibleList<K, T> : IList<T>
    {
        private IList<K> _innerItems;
        private Func<K, T> _converter;

        public ConvertibleList(IList<K> items, Func<K,T> converter)
        {
            _innerItems = items;
            _converter = converter;
        }

        /// <summary>
        /// Linear search that compares converted items with Equals. For example, items [1, 2, 3]
        /// with x =&gt; x * 10 and item 20 return 1. A converted value of null before a match
        /// throws NullReferenceException.
        /// </summary>
        public int IndexOf(T item)
        {
            for (int i = 0; i < _innerItems.Count; i++)
            {
                if (_converter(_innerItems[i]).Equals(item))
                    return i;
            }
           
            return -1;
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            _innerItems.RemoveAt(index);
        }

        public T this[int index]
        {
            get { return _converter(_innerItems[index]); }
            set { throw new NotSupportedException(); }
        }

        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            _innerItems.Clear();
        }

        public bool Contains(T item)
        {
            return (IndexOf(item) >= 0);
        }

        /// <summary>
        /// The array needs room for Count items from arrayIndex; otherwise writing past its end
        /// throws IndexOutOfRangeException.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            for (int i = 0; i < _innerItems.Count; i++)
                array[arrayIndex + i] = _converter(_innerItems[i]);
        }

        public int Count
        {
            get { return _innerItems.Count; }
        }

        public bool IsReadOnly
        {
            get { return _innerItems.IsReadOnly; }
        }

        /// <summary>
        /// Removes the first item whose converted value equals item, and the removal acts on the
        /// underlying list.
        /// </summary>
        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index >= 0)
            {
                RemoveAt(index);
                return true;
            }

            return false;
        }

        public IEnumerator<T> GetEnumerator()
        {
           return new ConvertibleEnumerator<K,T>(_innerItems,_converter);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
