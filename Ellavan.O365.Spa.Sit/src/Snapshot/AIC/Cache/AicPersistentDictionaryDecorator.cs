/*
 * Puts a persistent keyed collection of cached hosts, keyed by HostItemKey, behind the host-name
 * cache storage interface. Add, remove, lookup, key listing, save and dispose are forwarded
 * straight to it. The wrapper keeps no state of its own, so whatever the collection does on
 * duplicate keys, missing keys or saving applies unchanged. The collection is required at
 * construction, and disposing the wrapper disposes it too.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Data;


namespace Ellavan.O365.Spa.Sit.Snapshot.AIC.Cache
{
    /// <summary>
    /// Facade includes function for load, save, add and remove elements into PersistentKeyedCollection.
    /// </summary>
    internal class AicPersistentDictionaryDecorator : IAicHostNameCacheStorage, IDisposable
    {
        private readonly IPersistentKeyedCollection<HostItemKey, CachedAicHost> _collection;
        public AicPersistentDictionaryDecorator(IPersistentKeyedCollection<HostItemKey, CachedAicHost> collection)
        {
            _collection = Throw.IfNullElseReturn(collection, nameof(collection));
        }
        public void Dispose()
        {
            _collection?.Dispose();
        }
        public void Add(HostItemKey hostItemKey, CachedAicHost cachedAicHost)
        {
            this._collection.Add(hostItemKey, cachedAicHost);
        }
        public void Remove(HostItemKey hostItemKey)
        {
            this._collection.Remove(hostItemKey);
        }
        public void Save()
        {
            this._collection.Save();
        }

        public bool TryGetValue(HostItemKey key, out CachedAicHost value)
        {
            return this._collection.TryGetValue(key, out value);
        }

        public System.Collections.Generic.ICollection<HostItemKey> Keys => this._collection.Keys;
    }
}
