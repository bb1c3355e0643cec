/*
 * Keeps per-key event caches for parsed and not-parsed events, deletes a key's cache, and exposes
 * explicit Lock and Unlock calls.
 */
namespace Ellavan.Spa.Common.Core
{
    public interface IKeyedEventCacheManager<in TKey, TEvent, TCustomEvent>
    {
        IEventCache<TEvent> GetEventCache(TKey key);
        IEventCache<TCustomEvent> GetNotParsedEventCache(TKey key);
        void DeleteCache(TKey key);
        void Lock();
        void Unlock();
    }
}
