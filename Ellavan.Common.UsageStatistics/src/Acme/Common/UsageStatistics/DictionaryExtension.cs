/*
 * Lazily boxes each value of a string-keyed sequence to object, keeping the keys, so typed
 * counters fit CounterColumn.Items.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.UsageStatistics
{
    public static class DictionaryExtension
    {
        public static IEnumerable<KeyValuePair<string, object>> RecastToCounters<TValue>(this IEnumerable<KeyValuePair<string, TValue>> dict) =>
            dict.Select(i => new KeyValuePair<string, object>(i.Key, i.Value));
    }
}
