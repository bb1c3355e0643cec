/*
 * Key-value map contract with get, set, remove and key checks, plus RemoveNonexistentKeys, which
 * takes the collection of keys to keep.
 */
namespace Ellavan.Common.Sit.Configuration
{
    /// <summary>
    /// Потокобезопасные хранилище
    /// </summary>
    public interface ILockableMap<TKey, TValue>
    {
        TValue Get(TKey key);

        void Set(TKey key, TValue value);

        void Remove(TKey key);

        bool ContainsKey(TKey key);
        void RemoveNonexistentKeys(System.Collections.Generic.ICollection<TKey> existKeys);
    }
}
