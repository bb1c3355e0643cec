/*
 * A set with a capacity that evicts the least recently used element when an insertion pushes it
 * past that capacity. The HashSet answers membership, and the LinkedList keeps recency order with
 * the oldest first; both must hold the same elements. Add, Clear, Contains, CopyTo, Remove,
 * AddRange and GetEnumerator are synchronized on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Ellavan.Common.Services
{
    public class LruHashSet<T> : ICollection<T>
    {
        private readonly uint _capacity;
        private readonly HashSet<T> _hashSet = new HashSet<T>();
        private readonly LinkedList<T> _linkedList = new LinkedList<T>();

        public LruHashSet(uint capacity)
        {
            // A capacity of 0 becomes 10000.
            _capacity = capacity <= 0 ? 10000u : capacity;
        }

        public LruHashSet(uint capacity, IEnumerable<T> items)
        {
            _capacity = capacity <= 0 ? 10000u : capacity;
            ThrowHelper.ThrowIfNull(items, nameof(items));

            foreach (var item in items)
            {
                Add(item);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Add(T item)
        {
            return addInternal(item);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Clear()
        {
            _hashSet.Clear();
            _linkedList.Clear();
        }

        private bool addInternal(T item)
        {
            bool isAdded = _hashSet.Add(item);
            if (isAdded)
            {
                _linkedList.AddLast(item);
                // Eviction happens after the append, so the newest item is never the one removed.
                if (_hashSet.Count > _capacity)
                {
                    dequeue();
                }
            }

            return isAdded;
        }

        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Contains(T item)
        {
            // A hit moves the item to the tail, so Contains also refreshes recency;
            // LinkedList.Remove scans the list, so this step is linear in Count.
            if (!_hashSet.Contains(item))
            {
                return false;
            }

            _linkedList.Remove(item);
            _linkedList.AddLast(item);
            return true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copies in HashSet enumeration order, not in recency order.
            Array.Copy(_hashSet.ToArray(), 0, array, arrayIndex, _hashSet.Count);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Remove(T item)
        {
            if (!_hashSet.Remove(item))
            {
                return false;
            }

            _linkedList.Remove(item);
            return true;
        }

        public int Count
        {
            get { return _hashSet.Count; }
        }

        public bool IsReadOnly { get { return false; } }

        private void dequeue()
        {
            // The head is the least recently added or looked-up item.
            var item = _linkedList.First.Value;
            _linkedList.RemoveFirst();
            _hashSet.Remove(item);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public IEnumerable<T> AddRange(IEnumerable<T> items)
        {
            var added = new List<T>();
            foreach (var item in items)
            {
                // Items already present are refreshed through Contains and left out of the result;
                // newly added items can still be evicted by later ones in the same call.
                if (Contains(item))
                    continue;

                Add(item);
                added.Add(item);
            }

            return added;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates a snapshot, oldest first, so the set can change while the caller
            // iterates.
            var list = new List<T>();
            list.AddRange(_linkedList);
            return list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
