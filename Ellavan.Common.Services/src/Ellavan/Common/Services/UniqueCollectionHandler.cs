/*
 * Reduces a sequence to the first item for each key, keeping the original order.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Services
{
    public class UniqueCollectionHandler<T, TKey> : ICollectionHandler<T>
    {
        private readonly Func<T, TKey> _keySelector;

        public UniqueCollectionHandler(Func<T, TKey> keySelector)
        {
            _keySelector = keySelector;
        }

        public IEnumerable<T> Handle(IEnumerable<T> collection)
        {
            // A fresh set is made for each enumeration. Example: items keyed a, b, a yield only
            // the first two items.
            HashSet<TKey> keys = new HashSet<TKey>();

            foreach (T record in collection)
            {
                TKey key = _keySelector(record);

                if (keys.Add(key))
                    yield return record;
            }
        }
    }
}
