using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.Sit
{
    // Lost from the decompiled tree; written from their callers (Execute,
    // BaseContextFileStorage, ReadOnlyDictionaryCovarianceAdapter).
    public static class CollectionExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            return !items.Any();
        }

        /// <summary>
        /// Adds each pair; a key already present throws ArgumentException.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            foreach (var item in items)
                target.Add(item.Key, item.Value);
        }

        /// <summary>
        /// Converts each item lazily as the returned enumerator moves.
        /// </summary>
        public static IEnumerator<TOut> AdaptConverter<TIn, TOut>(this IEnumerator<TIn> source, Func<TIn, TOut> converter)
        {
            using (source)
            {
                while (source.MoveNext())
                    yield return converter(source.Current);
            }
        }

        // Written from its caller (060 ContainerData).
        /// <summary>
        /// A read-only view over the list; later changes to the list show through it.
        /// </summary>
        public static IList<T> ToReadOnlyCollection<T>(this IList<T> items)
        {
            return new System.Collections.ObjectModel.ReadOnlyCollection<T>(items);
        }

        // Written from its caller (060 ContainerData).
        /// <summary>
        /// A copy of the pairs in a new dictionary with the default key comparer.
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> items)
        {
            return items.ToDictionary(pair => pair.Key, pair => pair.Value);
        }
    }
}
