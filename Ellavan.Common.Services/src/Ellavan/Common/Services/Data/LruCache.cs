using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Ellavan.Common.Services.Data
{
    /// <summary>
    /// Fixed-size cache that evicts the least recently used entry; the list runs from oldest at the
    /// front to newest at the back.
    /// </summary>
    public class LruCache<K, V>
    {
        private readonly int capacity;
        private Dictionary<K, LinkedListNode<Pair<K, V>>> cacheMap = new Dictionary<K, LinkedListNode<Pair<K, V>>>();

        private LinkedList<Pair<K, V>> lruList = new LinkedList<Pair<K, V>>();

        public LruCache(int capacity = 0)
        {
            // Zero (also when no capacity is given) or a negative capacity falls back to 1000
            // entries.
            this.capacity = capacity <= 0 ? 1000 : capacity;
        }

        /// <summary>
        /// Synchronized locks on the instance, so callers locking the same cache object contend
        /// with these methods.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public V Get(K key)
        {
            // A miss returns default(V), so a stored default value can't be told apart from a
            // miss.
            if (this.cacheMap.TryGetValue(key, out LinkedListNode<Pair<K, V>> node))
            {
                V value = node.Value.Second;
                this.lruList.Remove(node);
                // Moving the node to the back marks it most recently used.
                this.lruList.AddLast(node);
                return value;
            }
            return default(V);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Add(K key, V val)
        {
            // Evicts before inserting to stay within capacity; an existing entry for the key is
            // replaced instead.
            if (this.cacheMap.TryGetValue(key, out LinkedListNode<Pair<K, V>> existing))
            {
                this.lruList.Remove(existing);
                this.cacheMap.Remove(key);
            }
            else if (this.cacheMap.Count >= this.capacity)
            {
                this.RemoveFirst();
            }

            LinkedListNode<Pair<K, V>> cacheItem = new LinkedListNode<Pair<K, V>>(new Pair<K, V>(key, val));
            this.lruList.AddLast(cacheItem);
            // Any earlier entry for the key was removed above, so the map and list stay in step.
            this.cacheMap.Add(key, cacheItem);
        }

        private void RemoveFirst()
        {
            // Remove from LRUPriority
            LinkedListNode<Pair<K, V>> node = this.lruList.First;
            this.lruList.RemoveFirst();

            // Remove from cache_map
            this.cacheMap.Remove(node.Value.First);
        }
    }
}
