/*
 * Keeps a persistent cache from HostItemKey to CachedAicHost records. The constructor either uses
 * a supplied storage or builds one from a persistent dictionary file named by product
 * configuration, and then decorates it. Every public method takes the same named mutex lock
 * policy. Save assigns a priority before adding an item and writes the cache out at once.
 * LoadCache copies the current entries into a plain dictionary.
 */
using System;
using System.Collections.Generic;

using Common.Logging;

using Ellavan.Common.CollectorStatistics;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.Sit.Snapshot.AIC.Cache;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.PersistentCollections;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC
{
	// The persistent collections' Factory (imported above), not this part's Snapshot.Factory.
	using Factory = Ellavan.Spa.Common.Data.PersistentCollections.Factory;

	internal class ItemToAicHostCache: IDisposable
	{
		private readonly IAicHostNameCacheStorage cache;
		private readonly ILockPolicy cacheLockPolicy;
		/// <summary>
		/// Handed to the persistent dictionary factory together with the file name.
		/// </summary>
		private static readonly Version aicHostNameCacheVersion = new Version(1, 0, 0, 0);
		private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        public ItemToAicHostCache(IAicHostNameCacheStorage cacheDictionary = null)
        {
            cacheLockPolicy = new MutexLockPolicy(ServiceConfiguration.AicHostNameCacheMutexName);
            using (var locker = new AutoLock(cacheLockPolicy))
            {
                var aicHostNameCacheFileName = ProductConfigurationHelper.GetAicHostNameCacheStorageFileName(ProductInfo.Get());
                logger.Debug("Constructor ItemToAicHostCache");
                // A supplied storage skips the file setup, though the configured file name is
                // still read first.
                if (cacheDictionary == null)
                {
	                var persistentKeyedCollectionFactory = new CreationPolicyAdapter<IPersistentKeyedCollection<HostItemKey, CachedAicHost>>(() =>
	                {
		                var cacheCollection =  Factory.GetPersistentDictionary<HostItemKey, CachedAicHost>(aicHostNameCacheFileName, aicHostNameCacheVersion);
		                return cacheCollection;
	                });

	                // The factory is called once here for the initial collection and is also
	                // handed to the decorator along with the file name.
	                var cacheCreationPolicy = new PersistentKeyedCollectionRecreateDecorator<HostItemKey, CachedAicHost>(persistentKeyedCollectionFactory.Create(),
		                persistentKeyedCollectionFactory,
		                aicHostNameCacheFileName);
                    cache = new AicPersistentDictionaryDecorator(cacheCreationPolicy);
                }
                else
                {
                    cache = cacheDictionary;
                }
			}			
        }

		public Dictionary<HostItemKey, CachedAicHost> LoadCache()
		{
			using(var locker = new AutoLock(cacheLockPolicy))
			{
				var result = new Dictionary<HostItemKey, CachedAicHost>();
				foreach (var key in GetItems())
				{
					var item = Load(key);
					// Keys whose Load returns null are left out of the result.
					if (item != null)
					{
						result.Add(key, item);
					}
				}
				return result;
			}
		}

		public void Store()
		{
			using (var locker = new AutoLock(cacheLockPolicy))
			{
				cache.Save();
			}
		}
		public void Delete(HostItemKey key)
		{
			using (var locker = new AutoLock(cacheLockPolicy))
			{
				cache.Remove(key);
			}
		}

		public ICollection<HostItemKey> GetItems()
		{
			ICollection<HostItemKey> result;
			using (var locker = new AutoLock(cacheLockPolicy))
			{
				// A null Keys collection from the storage is returned as an empty list.
				var keys = cache.Keys ?? new List<HostItemKey>();
				result = keys;
			}
			return result;
		}

		public int GetItemPriority(HostItemKey id, string hostName)
		{
			int result;
			using (var lock1 = new AutoLock(cacheLockPolicy))
			{
				// A key that is already present keeps its stored priority.
				if (cache.TryGetValue(id, out CachedAicHost item))
				{
					var priority = item.Priority;
					result = priority;
				}
				else
				{
					// Otherwise the priority is one more than the highest among entries with this
					// host name. For example, priorities 1 and 3 for that host give 4, and no such
					// entries give 1.
					var max = 0;
					foreach (var hostItemKey in cache.Keys)
					{
						if (!cache.TryGetValue(hostItemKey, out CachedAicHost cachedHost)
						    || cachedHost.HostName != hostName
						    || cachedHost.Priority <= max)
						{
							continue;
						}

						max = cachedHost.Priority;
					}

					result = max + 1;
				}
			}
			return result;
		}
		public void Save(CachedAicHost item, HostItemKey id)
		{
			using (var locker = new AutoLock(cacheLockPolicy))
			{
				// Priority is computed before Add, so it reflects the cache contents as they were
				// before this item was added.
				item.Priority = GetItemPriority(id, item.HostName);
				cache.Add(id, item);
				logger.Info($"Save CachedAicHost '{item.HostName}' with key {id}");
				// Each Save writes the whole cache through Store right away.
				Store();
			}
		}
		public CachedAicHost Load(HostItemKey id)
		{
			CachedAicHost result;
			using (var locker = new AutoLock(cacheLockPolicy))
			{
				result = (cache.TryGetValue(id, out CachedAicHost item)) ? item : null;
			}
			return result;
		}
		#region IDisposable
		public void Dispose()
		{
			using (var lock1 = new AutoLock(cacheLockPolicy))
			{
				cache?.Dispose();
			}
		}
		#endregion
	}
}
