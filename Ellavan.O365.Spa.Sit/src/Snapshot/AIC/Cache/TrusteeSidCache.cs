/*
 * Persists a map from principal info to SID string in a per-host storage file, running each
 * operation under the supplied lock policy. Save only adds to the in-memory collection and raises
 * the unsaved flag, and Store writes the collection and clears that flag. Load reloads the file
 * before a lookup only while the flag is clear. Remove and Clear each load, change and save the
 * file within one locked call. Dispose disposes the storage if it implements IDisposable.
 */
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Loader;
using Ellavan.Spa.Common.Saver;
using Ellavan.Spa.Common.Storage;
using Ellavan.O365.Spa.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC.Cache
{
    internal class TrusteeSidCache : IContextStorage<UniquePrincipalInfo, string>, IContextSaver<UniquePrincipalInfo, string>, IContextLoader<UniquePrincipalInfo, string>, IDisposable
    {
        private static readonly ILog Log;

        /// <summary>
        /// Passed to the persistent dictionary factory as the schema version, and the factory is
        /// asked to recreate the store when a loaded file does not match.
        /// </summary>
        private static readonly Version CacheVersion;

        private readonly IPersistentKeyedCollection<UniquePrincipalInfo, string> storage;

        private readonly string cacheHostName;

        private readonly ILockPolicy cacheLockPolicy;

        private readonly string storageFileName;

        /// <summary>
        /// Set by Save and cleared by Store, and Load reads it to decide whether to reload from the
        /// file.
        /// </summary>
        private bool hasUnsavedEntries;

        static TrusteeSidCache()
        {
            Log = LogManager.GetCurrentClassLogger();
            CacheVersion = new Version(1, 0, 0, 0);
        }

        /// <summary>
        /// The host name selects the storage file through ProductConfigurationHelper and is not
        /// null-checked, while lockPolicy must be non-null.
        /// </summary>
        public TrusteeSidCache(string hostName, ILockPolicy lockPolicy)
        {
            Func<IPersistentKeyedCollection<UniquePrincipalInfo, string>> factory;
            cacheHostName = hostName;
            cacheLockPolicy = Throw.IfNullElseReturn<ILockPolicy>(lockPolicy, "lockPolicy");
            storageFileName = ProductConfigurationHelper.GetAicTrusteeSidCacheStorageFileName(ProductInfo.Get(), hostName);
            // The factory is wrapped in a creation policy that is used once for the initial
            // collection and is also handed, with the file name, to the recreate decorator.
            factory = () => Ellavan.Spa.Common.Data.PersistentCollections.Factory.GetPersistentDictionary<UniquePrincipalInfo, string>(storageFileName, CacheVersion, recreateOnSchemaMismatch: true, orderLoadedItems: true);
            CreationPolicyAdapter<IPersistentKeyedCollection<UniquePrincipalInfo, string>> creationPolicy = new CreationPolicyAdapter<IPersistentKeyedCollection<UniquePrincipalInfo, string>>(factory);
            storage = new Ellavan.Spa.Common.Data.PersistentCollections.PersistentKeyedCollectionRecreateDecorator<UniquePrincipalInfo, string>(creationPolicy.Create(), creationPolicy, storageFileName);
        }

        public void Store()
        {
            AutoLock autoLock = new AutoLock(cacheLockPolicy);
            try
            {
                storage.Save();
                hasUnsavedEntries = false;
            }
            finally
            {
                ((IDisposable)autoLock).Dispose();
            }
            // The log entry is written after the lock is released in the finally block.
            Log.Debug("Cache " + cacheHostName + " has been saved to " + storageFileName);
        }

        public void Remove(UniquePrincipalInfo key)
        {
            AutoLock autoLock = new AutoLock(cacheLockPolicy);
            try
            {
                storage.Load();
                storage.Remove(key);
                storage.Save();
            }
            finally
            {
                ((IDisposable)autoLock).Dispose();
            }
        }

        public void Clear()
        {
            AutoLock autoLock = new AutoLock(cacheLockPolicy);
            try
            {
                storage.Load();
                storage.Clear();
                storage.Save();
            }
            finally
            {
                ((IDisposable)autoLock).Dispose();
            }
            Log.Info("Cache " + cacheHostName + " has been removed " + storageFileName);
        }

        /// <summary>
        /// Entries whose key has both Name and Type null, and entries with a null SID, are skipped.
        /// Each remaining entry takes the lock separately through Save(sid, key), and nothing
        /// reaches the file until Store is called.
        /// </summary>
        public void Save(Dictionary<UniquePrincipalInfo, string> itemsMap)
        {
            foreach (KeyValuePair<UniquePrincipalInfo, string> item in itemsMap.Distinct())
            {
                if (item.Key.Name == null && item.Key.Type == null)
                {
                    continue;
                }
                if (item.Value != null)
                {
                    Save(item.Value, item.Key);
                }
            }
        }

        public void Save(string sid, UniquePrincipalInfo key)
        {
            AutoLock autoLock = new AutoLock(cacheLockPolicy);
            try
            {
                storage.Add(key, sid);
                hasUnsavedEntries = true;
            }
            finally
            {
                ((IDisposable)autoLock).Dispose();
            }
        }

        public string Load(UniquePrincipalInfo key)
        {
            string result;
            AutoLock autoLock = new AutoLock(cacheLockPolicy);
            try
            {
                // Reloads from storage on lookups while no unsaved entries are pending, so the
                // result reflects the latest saved file.
                if (!hasUnsavedEntries)
                {
                    storage.Load();
                }
                string sid;
                // A key that is not present yields null rather than an exception.
                result = storage.TryGetValue(key, out sid) ? sid : null;
            }
            finally
            {
                ((IDisposable)autoLock).Dispose();
            }

            return result;
        }

        public void Dispose()
        {
            // The early return inside try still runs the finally block, so the lock is released in
            // both paths.
            AutoLock autoLock = new AutoLock(cacheLockPolicy);
            try
            {
                IDisposable disposable = storage as IDisposable;
                if (disposable == null)
                    return;
                disposable.Dispose();
            }
            finally
            {
                ((IDisposable)autoLock).Dispose();
            }
        }
    }
}
