/*
 * Dictionary whose contents can also be loaded from and saved to storage.
 */
using System.Collections.Generic;

namespace Ellavan.Common.Sit.PersistentDictionary
{
    public interface IPersistentDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        void Load();

        void Save();
    }
}
