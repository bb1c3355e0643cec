/*
 * Filters keys by their absence from a data map. Filter(key) is true when the map holds no items
 * for the key or, when a value filter is supplied, when none of the key's values survive that
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Services;

namespace Ellavan.Auditing.Services
{
    public class FilterMapAbsenceWrap<TKey, TValue> : IFilter<TKey>, IDisposable
    {
        private readonly IDataMap<TKey, TValue> map;
        private readonly IFilter<TValue> internalValueFilter;

        public FilterMapAbsenceWrap(IDataMap<TKey, TValue> map, IFilter<TValue> internalValueFilter = null)
        {
            this.map = map;
            this.internalValueFilter = internalValueFilter;
        }

        public bool Filter(TKey item)
        {
            if (this.internalValueFilter == null)
                return map.ItemsCount(item) <= 0;
            IEnumerable<TValue> data;
            return !map.TryGetData((item), out data) || !internalValueFilter.Filter(data).Any();
        }

        public IEnumerable<TKey> Filter(IEnumerable<TKey> items)
        {
            // Keeps only the keys for which the single-key Filter returns false, that is, the keys
            // that are present in the map.
            return items.Where(s => !Filter(s));
        }

        public void Dispose()
        {
        }
    }
}
