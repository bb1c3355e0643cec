// Written from its callers (117 AuditRecord, 120 AuditRecordFactory, 141 AccountCache): the
// product's dictionary lookup with a fallback value, missing from the tree.
using System.Collections.Generic;

namespace Ellavan.Spa.Common
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The value stored under key, or defaultValue when the key is absent.
        /// </summary>
        public static TValue TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
        }
    }
}
