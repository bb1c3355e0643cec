/*
 * Forwards each IDataMap call to a wrapped map while holding one private lock, so calls made
 * through the same wrapper never run at the same time. Dispose does nothing, leaving the wrapped
 * map to whoever created it.
 */
using System.Collections.Generic;

namespace Ellavan.Common.Services
{
    public class DataMapLockWrapper<TKey, TValue> : IDataMap<TKey, TValue>
    {
        private readonly IDataMap<TKey, TValue> dataMap;
        private readonly object syncLock = new object();

        public DataMapLockWrapper(IDataMap<TKey, TValue> dataMap)
        {
            this.dataMap = dataMap;
        }

        public bool TryGetData(TKey key, out IEnumerable<TValue> values)
        {
            lock (this.syncLock)
            {
                // The sequence is handed back after the lock is released, so if the inner map
                // returns a lazily evaluated sequence, enumerating it is not covered by the lock.
                return this.dataMap.TryGetData(key, out values);
            }
        }

        public bool TryGetFirst(TKey key, out TValue value)
        {
            lock (this.syncLock)
            {
                return this.dataMap.TryGetFirst(key, out value);
            }
        }
        public int ItemsCount(TKey key)
        {
            lock (this.syncLock)
            {
                return this.dataMap.ItemsCount(key);
            }
        }

        public int AllItemsCount
        {
            get
            {
                lock (this.syncLock)
                {
                    return this.dataMap.AllItemsCount;
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
