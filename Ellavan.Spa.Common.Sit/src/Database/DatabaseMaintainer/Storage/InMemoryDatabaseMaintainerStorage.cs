/*
 * Keeps the last maintenance times in a caller-supplied two-level dictionary: DbKey, then string
 * key, then time. Each operation runs under the lock policy's lock. Put creates the inner map for
 * a database the first time it is needed, and Remove drops a database's inner map as a whole.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer.Storage
{
    class InMemoryDatabaseMaintainerStorage : IDatabaseMaintainerStorage
    {
        #region "Fields"
        private IDictionary<DbKey, IDictionary<string, DateTime>> db;

        private ILockPolicy lockPolicy;
        #endregion

        public InMemoryDatabaseMaintainerStorage(
            IDictionary<DbKey, IDictionary<string, DateTime>> db, ILockPolicy lockPolicy)
        {
            this.db = Throw.IfNullElseReturn(db);
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy);
        }

        public void Put(string key, DbKey dbKey, DateTime value)
        {
            using (new AutoLock(lockPolicy))
            {
                IDictionary<string, DateTime> dbDictionary;
                // The inner map is created only when it is first needed, so TryGet on an unknown
                // dbKey finds no entry rather than an empty map.
                if (!db.TryGetValue(dbKey, out dbDictionary))
                {
                    dbDictionary = new Dictionary<string, DateTime>();
                    db.Add(dbKey, dbDictionary);
                }
                // Overwrites an existing time, otherwise adds one, so repeated Puts keep a single
                // entry per key.
                if (dbDictionary.ContainsKey(key))
                {
                    dbDictionary[key] = value;
                }
                else
                {
                    dbDictionary.Add(key, value);
                }
            }
        }

        public bool TryGet(string key, DbKey dbKey, out DateTime value)
        {
            using (new AutoLock(lockPolicy))
            {
                IDictionary<string, DateTime> tmp;
                if (db.TryGetValue(dbKey, out tmp))
                {
                    return tmp.TryGetValue(key, out value);
                }
                else
                {
                    // The out parameter must be set on every path, so a missing database yields
                    // the default DateTime and false, the same as a missing key.
                    value = new DateTime();
                    return false;
                }
            }
        }

        public void Remove(DbKey dbKey)
        {
            using (new AutoLock(lockPolicy))
            {
                // IDictionary.Remove returns false for an unknown dbKey, so removing one does
                // nothing and does not throw.
                db.Remove(dbKey);
            }
        }
    }
}
