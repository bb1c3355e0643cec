using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Services;

namespace Ellavan.Auditing.Services.Database
{
    /// <summary>
    /// Represents decorator for IDataMap that adds new key - value into in-memory cache.
    /// </summary>
    public class SnapshotDataMap<TKey, TValue> : IDataMap<TKey, TValue>
    {
        private readonly IDataMap<TKey, TValue> _map;
        private readonly Dictionary<TKey, List<TValue>> _cache = new Dictionary<TKey, List<TValue>>();

        public SnapshotDataMap(IDataMap<TKey, TValue> map)
        {
            _map = map;
        }

        public void Dispose()
        {
            _map?.Dispose();
            _cache.Clear();
        }

        /// <summary>
        /// Gets all values by key from decorated map and cache.
        /// </summary>
        /// <param name="key"> A key to get from map and cache. </param>
        /// <param name="values"> An output of values. </param>
        /// <returns> Returns True if values for key are found in map or cache. </returns>
        public bool TryGetData(TKey key, out IEnumerable<TValue> values)
        {
            // The decorated map is checked first, and cached values for a key are appended
            // to the map's values when both sources hold the key.
            if (!_map.TryGetData(key, out values))
            {
                if (!_cache.TryGetValue(key, out var list))
                    return false;

                values = list;
            }
            else if (_cache.TryGetValue(key, out var cached))
            {
                values = values.Concat(cached);
            }

            return true;
        }

        /// <summary>
        /// Gets the first found value by key from decorated map or cache.
        /// </summary>
        /// <param name="key"> A key to get from map or cache. </param>
        /// <param name="value"> An output of value. </param>
        /// <returns> Returns True if value for key is found in map or cache. </returns>
        public bool TryGetFirst(TKey key, out TValue value)
        {
            if (!_map.TryGetFirst(key, out value))
            {
                if (_cache.TryGetValue(key, out var list))
                {
                    // A cached list always holds at least one value, because Add creates each list
                    // with one item.
                    value = list[0];
                    return true;
                }

                value = default;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns count of values by key from decorated map and cache.
        /// </summary>
        /// <param name="key"> A key to check from map and cache. </param>
        /// <returns> Returns count of values by key. </returns>
        public int ItemsCount(TKey key)
        {
            var countInMap = _map.ItemsCount(key);
            // Counts every value added under the cached key.
            var countInCache = _cache.TryGetValue(key, out var cached) ? cached.Count : 0;
            return countInMap + countInCache;
        }

        /// <summary>
        /// Returns count of all values from map and cache.
        /// </summary>
        public int AllItemsCount
        {
            // The cache adds its number of values across all keys.
            get { return _map.AllItemsCount + _cache.Values.Sum(l => l.Count); }
        }

        /// <summary>
        /// Creates new pair of key and value in the cache.
        /// </summary>
        /// <param name="key"> A key to add. </param>
        /// <param name="value"> A value to add. </param>
        public void Add(TKey key, TValue value)
        {
            // A repeated key appends to its existing list instead of replacing it.
            if (_cache.TryGetValue(key, out var list))
                list.Add(value);
            else
                _cache.Add(key, new List<TValue> { value });
        }
    }
}
