/*
 * Presents several IDataMap instances as one map, visiting them in the order they were supplied.
 * TryGetData gathers the values from every map that has the key, TryGetFirst stops at the first
 * map that reports a value, and both counts are sums over the maps. Dispose disposes every inner
 * map, so the composite takes ownership of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.Services
{
    public class CompositeDataMap<TKey, TValue> : IDataMap<TKey, TValue>
    {
        private readonly List<IDataMap<TKey, TValue>> dataMaps = new List<IDataMap<TKey, TValue>>();

        public CompositeDataMap(IEnumerable<IDataMap<TKey, TValue>> dataMaps)
        {
            if (dataMaps == null)
            {
                throw new ArgumentNullException("dataMaps");
            }

            this.dataMaps.AddRange(dataMaps);
        }

        public bool TryGetData(TKey key, out IEnumerable<TValue> values)
        {
            var result = new List<TValue>();
            foreach (var dataMap in this.dataMaps)
            {
                IEnumerable<TValue> data;
                if (dataMap.TryGetData(key, out data))
                {
                    result.AddRange(data);
                }
            }

            values = result;
            // Returns true only when the merged list is non-empty, so a map that reports success
            // with no values does not count; values is a list even when false is returned.
            return values.Any();
        }

        public int ItemsCount(TKey key)
        {
            return this.dataMaps.Sum(d => d.ItemsCount(key));
        }

        public bool TryGetFirst(TKey key, out TValue value)
        {
            foreach (var dataMap in this.dataMaps)
            {
                if (dataMap.TryGetFirst(key, out value))
                {
                    return true;
                }
            }

            value = default(TValue);
            return false;
        }

        public int AllItemsCount
        {
            get { return this.dataMaps.Sum(d => d.AllItemsCount); }
        }

        public void Dispose()
        {
            foreach (var map in this.dataMaps)
            {
                map.Dispose();
            }
        }
    }
}
