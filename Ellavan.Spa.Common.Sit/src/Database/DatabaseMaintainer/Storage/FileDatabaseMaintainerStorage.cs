/*
 * Persists the last maintenance times in a PersistentKeyedCollection that maps each DbKey to a
 * list of serializable (key, time) pairs. Each operation takes the lock policy's lock and calls
 * Load before it reads or writes, so it sees the latest saved state. Put and Remove then call Save
 * at once. The pair list is turned into a dictionary for lookups and turned back into a list for
 * storage.
 */
using System.Collections.Generic;
using System.Linq;

using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer.Storage
{
    class FileDatabaseMaintainerStorage : IDatabaseMaintainerStorage
    {
        #region "Fields"
        private PersistentKeyedCollection<DbKey, IList<SerializableKeyValuePair<string, System.DateTime>>> collection;

        private ILockPolicy lockPolicy;
        #endregion

        public FileDatabaseMaintainerStorage(
            PersistentKeyedCollection<DbKey, IList<SerializableKeyValuePair<string, System.DateTime>>> collection, ILockPolicy lockPolicy)
        {
            this.collection = Throw.IfNullElseReturn(collection);
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy);
        }

        // Put and TryGet were lost from this class (IDatabaseMaintainerStorage asks for them);
        // written after InMemoryDatabaseMaintainerStorage, over the file: each runs under the lock
        // and reloads first, and Put saves at once.
        public void Put(string key, DbKey dbKey, System.DateTime value)
        {
            using (new AutoLock(lockPolicy))
            {
                collection.Load();
                IList<SerializableKeyValuePair<string, System.DateTime>> list;
                // A missing dbKey starts from an empty map. Assigning through the indexer replaces
                // an earlier time for the same key, so the list keeps one pair per key.
                var times = collection.TryGetValue(dbKey, out list) ? ToDictionary(list) : new Dictionary<string, System.DateTime>();
                times[key] = value;
                // The rebuilt list follows the dictionary's enumeration order, not the order of
                // the earlier list.
                collection.Add(dbKey, ToList(times));
                collection.Save();
            }
        }

        public bool TryGet(string key, DbKey dbKey, out System.DateTime value)
        {
            using (new AutoLock(lockPolicy))
            {
                collection.Load();
                IList<SerializableKeyValuePair<string, System.DateTime>> list;
                if (collection.TryGetValue(dbKey, out list))
                {
                    // Builds the whole dictionary on every lookup. It throws if the saved list
                    // holds the same key twice.
                    return ToDictionary(list).TryGetValue(key, out value);
                }
                // The out parameter must be set on every path, so a missing dbKey yields the
                // default DateTime together with false.
                value = new System.DateTime();
                return false;
            }
        }

        /// <summary>
        /// Drops every key recorded for that database in one step and saves at once.
        /// </summary>
        public void Remove(DbKey dbKey)
        {
            using (new AutoLock(lockPolicy))
            {
                collection.Load();
                collection.Remove(dbKey);
                collection.Save();
            }
        }

        /// <summary>
        /// Enumerable.ToDictionary throws ArgumentException on duplicate keys, so a list with
        /// repeated keys cannot be read.
        /// </summary>
        private static IDictionary<TKey, TValue> ToDictionary<TKey, TValue>(IList<SerializableKeyValuePair<TKey, TValue>> list)
        {
            return list.ToDictionary(x => x.Key, x => x.Value);
        }

        private static IList<SerializableKeyValuePair<TKey, TValue>> ToList<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
        {
            return dictionary.Select(x => new SerializableKeyValuePair<TKey, TValue>(x.Key, x.Value)).ToList();
        }
    }
}
