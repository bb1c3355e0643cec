using System.Collections.Generic;
using System.Linq;

using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer.Storage
{
    /// <summary>
    /// Stores last run times per DbKey in a persistent collection, each as a list of key and time
    /// pairs.
    /// </summary>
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

        public void Remove(DbKey dbKey)
        {
            // Load, remove and save run under one lock so a concurrent write cannot be lost
            // between reading and saving.
            using (new AutoLock(lockPolicy))
            {
                collection.Load();
                collection.Remove(dbKey);
                collection.Save();
            }
        }

        private static IDictionary<TKey, TValue> ToDictionary<TKey, TValue>(IList<SerializableKeyValuePair<TKey, TValue>> list)
        {
            // Throws if the list holds the same key twice.
            return list.ToDictionary(x => x.Key, x => x.Value);
        }

        private static IList<SerializableKeyValuePair<TKey, TValue>> ToList<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
        {
            return dictionary.Select(x => new SerializableKeyValuePair<TKey, TValue>(x.Key, x.Value)).ToList();
        }
    }
}
