// Written from its callers (147's and 126's BackgroundTaskManagerProxy and caches, which hand it the
// collection, the creation policy that made it and its file name): a persistent keyed collection
// that starts over when its file cannot be read. A Load that throws deletes the file and replaces
// the collection by a fresh one from the creation policy; everything else goes to the current
// collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Sit.CreationPolicy;

namespace Ellavan.Spa.Common.Data.PersistentCollections
{
    public class PersistentKeyedCollectionRecreateDecorator<TKey, TValue> : IPersistentKeyedCollection<TKey, TValue>
    {
        private readonly ICreationPolicy<IPersistentKeyedCollection<TKey, TValue>> creationPolicy;
        private readonly string fileName;
        private IPersistentKeyedCollection<TKey, TValue> inner;

        public PersistentKeyedCollectionRecreateDecorator(IPersistentKeyedCollection<TKey, TValue> inner,
            ICreationPolicy<IPersistentKeyedCollection<TKey, TValue>> creationPolicy, string fileName)
        {
            this.inner = Ellavan.Common.Sit.Throw.IfNullElseReturn(inner, nameof(inner));
            this.creationPolicy = Ellavan.Common.Sit.Throw.IfNullElseReturn(creationPolicy, nameof(creationPolicy));
            this.fileName = fileName;
        }

        public void Load()
        {
            try
            {
                inner.Load();
            }
            catch (Exception)
            {
                inner.Dispose();
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                    File.Delete(fileName);
                inner = creationPolicy.Create();
            }
        }

        public bool IsExists() => inner.IsExists();
        public void Save() => inner.Save();
        public bool TryGetValue(TKey key, out TValue value) => inner.TryGetValue(key, out value);
        public ICollection<TKey> Keys => inner.Keys;
        public void Add(TKey key, TValue value) => inner.Add(key, value);
        public bool Remove(TKey key) => inner.Remove(key);
        public void Add(KeyValuePair<TKey, TValue> item) => inner.Add(item);
        public void Clear() => inner.Clear();
        public bool Contains(KeyValuePair<TKey, TValue> item) => inner.Contains(item);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => inner.CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<TKey, TValue> item) => inner.Remove(item);
        public int Count => inner.Count;
        public bool IsReadOnly => inner.IsReadOnly;
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Lock() => inner.Lock();
        public void Unlock() => inner.Unlock();
        public void Dispose() => inner.Dispose();
    }
}
