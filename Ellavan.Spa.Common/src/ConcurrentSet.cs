// Written from its callers (172 TaskService, BackgroundTaskManager, ContainerLogWriterFactory): a set
// that several threads add to, read and enumerate, missing from the tree. Only the members they use.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ellavan.Spa.Common
{
    public class ConcurrentSet<T> : IEnumerable<T>
    {
        private readonly ConcurrentDictionary<T, byte> _items = new ConcurrentDictionary<T, byte>();

        /// <summary>False when the item was already there.</summary>
        public bool Add(T item)
        {
            return _items.TryAdd(item, 0);
        }

        public bool Contains(T item)
        {
            return _items.ContainsKey(item);
        }

        /// <summary>False when the item was not there.</summary>
        public bool Remove(T item)
        {
            return _items.TryRemove(item, out _);
        }

        /// <summary>A snapshot-safe enumeration: items added or removed meanwhile may or may not show.</summary>
        public IEnumerator<T> GetEnumerator()
        {
            return _items.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
