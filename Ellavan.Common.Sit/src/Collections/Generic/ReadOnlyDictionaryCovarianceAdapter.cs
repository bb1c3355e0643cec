/*
 * Presents a read-only dictionary of TValue1 values as one of TValue2 values, which the constraint
 * makes a base type of TValue1. Every lookup, count and key query is forwarded unchanged to the
 * wrapped dictionary, and each value is upcast as it leaves. Values and the typed enumerator wrap
 * the target's sequences rather than copying them into a new collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Ellavan.Common.Sit.Collections.Generic
{
    public class ReadOnlyDictionaryCovarianceAdapter<TKey,TValue1,TValue2> : IReadOnlyDictionary<TKey, TValue2> where TValue1 : TValue2
    {
        private readonly IReadOnlyDictionary<TKey, TValue1> target;
        public ReadOnlyDictionaryCovarianceAdapter(IReadOnlyDictionary<TKey, TValue1> target)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            this.target = target;
        }
        public TValue2 this[TKey key]
        {
            get { return target[key]; }
        }
        public IEnumerable<TKey> Keys
        {
            get { return target.Keys; }
        }
        public IEnumerable<TValue2> Values
        {
            // The identity lambda is what performs the implicit TValue1-to-TValue2 conversion that
            // the where constraint allows, applied lazily per element.
            get { return target.Values.Select<TValue1, TValue2>(x => x); }
        }
        public int Count
        {
            get { return target.Count; }
        }
        public bool ContainsKey(TKey key)
        {
            return target.ContainsKey(key);
        }
        public IEnumerator<KeyValuePair<TKey, TValue2>> GetEnumerator()
        {
            return target.GetEnumerator().AdaptConverter(x => new KeyValuePair<TKey,TValue2>(x.Key, x.Value));
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            // This non-generic path returns the target's own enumerator, so its items are
            // KeyValuePair<TKey, TValue1> rather than the TValue2 pairs given by the generic
            // GetEnumerator.
            return ((IEnumerable)target).GetEnumerator();
        }
        public bool TryGetValue(TKey key, out TValue2 value)
        {
            // An out argument must match the target's exact type, so the value is read into a
            // TValue1 local and then assigned; on a miss that local holds default(TValue1).
            TValue1 originalValue;
            var result = target.TryGetValue(key, out originalValue);
            value = originalValue;
            return result;
        }
    }
}
