namespace Ellavan.Common.MicrosoftGraph
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    
    /// <summary>
    /// Fixed-size cache; the linked list runs from least recently used (first) to most recently
    /// used (last).
    /// </summary>
    public class LruCache<K, V>
    {
        private readonly int capacity;
        private Dictionary<K, LinkedListNode<IdentityPair<K, V>>> dict = new Dictionary<K, LinkedListNode<IdentityPair<K, V>>>();
        private LinkedList<IdentityPair<K, V>> cacheQueue = new LinkedList<IdentityPair<K, V>>();

        public LruCache()
            : this(0)
        {
        }

        public LruCache(int capacity)
        {
            // A non-positive capacity falls back to 1000 entries.
            this.capacity = capacity <= 0 ? 1000 : capacity;
        }

        /// <summary>
        /// Synchronized locks on the instance, so the dictionary and list are updated together.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public V Get(K key)
        {
            // A miss returns default(V), which cannot be told apart from a stored default value.
            if (this.dict.TryGetValue(key, out var foundValue))
            {
                V val = foundValue.Value.v;
                // Moving the hit node to the end marks it most recently used.
                cacheQueue.Remove(foundValue);
                cacheQueue.AddLast(foundValue); // add at the end
                return val;
            }

            return default(V);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Add(K key, V val)
        {
            // Makes room before inserting, keeping the count at or below capacity; an existing
            // entry for the key is replaced instead.
            if (this.dict.TryGetValue(key, out var existing))
            {
                cacheQueue.Remove(existing);
                this.dict.Remove(key);
            }
            else if (this.dict.Count >= this.capacity)
            {
                EvictFirstElem();
            }

            var node = new LinkedListNode<IdentityPair<K, V>>(new IdentityPair<K, V>(key, val));
            cacheQueue.AddLast(node);
            // Any earlier entry for the key was removed above, so the map and list stay in step.
            this.dict.Add(key, node);
        }

        private void EvictFirstElem()
        {
            // remove least used
            var nodeToRemove = cacheQueue.First;
            cacheQueue.RemoveFirst();
            this.dict.Remove(nodeToRemove.Value.k);
        }

    }
}
