using System.Collections.Generic;

namespace Ellavan.Common.Sit.Collections.Generic
{
    // Lost from the decompiled tree; written from its callers (064 ContainerSessionsState,
    // SessionsStateWriterCachingProxy).
    /// <summary>
    /// Two pairs are equal when their keys and their values are equal by the default comparers.
    /// </summary>
    public class KeyValuePairEqualityComparer<TKey, TValue> : IEqualityComparer<KeyValuePair<TKey, TValue>>
    {
        public bool Equals(KeyValuePair<TKey, TValue> x, KeyValuePair<TKey, TValue> y)
        {
            return EqualityComparer<TKey>.Default.Equals(x.Key, y.Key)
                && EqualityComparer<TValue>.Default.Equals(x.Value, y.Value);
        }

        public int GetHashCode(KeyValuePair<TKey, TValue> obj)
        {
            unchecked
            {
                return EqualityComparer<TKey>.Default.GetHashCode(obj.Key) * 397
                    ^ EqualityComparer<TValue>.Default.GetHashCode(obj.Value);
            }
        }
    }
}
