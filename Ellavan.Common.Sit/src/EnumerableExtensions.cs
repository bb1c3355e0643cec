using System.Collections.Generic;

namespace Ellavan.Common.Sit
{
    // Lost from the decompiled tree; written from their caller (059 ContainerDatabaseFacadeBase).
    public static class EnumerableExtensions
    {
        /// <summary>
        /// A sequence holding the one instance.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this T instance)
        {
            return new[] { instance };
        }

        /// <summary>
        /// The value stored under key, or defaultValue when the key is absent.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }
}
