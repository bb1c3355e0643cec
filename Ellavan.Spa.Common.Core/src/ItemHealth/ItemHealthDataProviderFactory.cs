/*
 * Keeps one health data provider per HostItemKey, creating each on first request through
 * HostHealthDataProviderFactory.CreateItem over the shared host store and dataset writer. Repeated
 * requests for a key return the cached provider until Delete removes it. Delete removes the
 * provider's stored item data and then disposes the provider. Dispose runs Delete for every cached
 * key, so disposing the factory also clears those items from storage.
 */
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.HostHealth;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.ContextFactory;
using Ellavan.Spa.Common.Data;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Core.ItemHealth
{
    public class ItemHealthDataProviderFactory : IDisposableContextFactory<IHealthDataProvider, HostItemKey>
    {
        private readonly IDataSetWriter<LogEventInfo> dataSetWriter;
        private readonly IStorageAccessor<HostHealthData> hostStorageAccessor;
        private readonly HostHealthDataProviderFactory hostHealthDataProviderFactory;
        private readonly Dictionary<HostItemKey, IHealthDataProvider> dataProvidersStorage;

        /// <summary>
        /// The private constructor runs first, so the cache exists before the arguments are
        /// checked.
        /// </summary>
        public ItemHealthDataProviderFactory(IDataSetWriter<LogEventInfo> dataSetWriter, IStorageAccessor<HostHealthData> hostStorageAccessor, HostHealthDataProviderFactory hostHealthDataProviderFactory)
            : this()
        {
            if (dataSetWriter == null)
                throw new ArgumentNullException(nameof(dataSetWriter));

            if (hostStorageAccessor == null)
                throw new ArgumentNullException(nameof(hostStorageAccessor));

            if (hostHealthDataProviderFactory == null)
                throw new ArgumentNullException(nameof(hostHealthDataProviderFactory));

            this.dataSetWriter = dataSetWriter;
            this.hostStorageAccessor = hostStorageAccessor;
            this.hostHealthDataProviderFactory = hostHealthDataProviderFactory;
        }

        private ItemHealthDataProviderFactory()
        {
            dataProvidersStorage = new Dictionary<HostItemKey, IHealthDataProvider>();
        }

        public IHealthDataProvider GetOrCreate(HostItemKey context)
        {
            if (!dataProvidersStorage.ContainsKey(context))
            {
                // Each new provider gets its own wrapper around the one shared dataset writer and
                // uses the key's container and item ids to find its entry.
                dataProvidersStorage[context] = hostHealthDataProviderFactory.CreateItem(
                     hostStorageAccessor,
                     new ResourceWrapper<IDataSetWriter<LogEventInfo>>(dataSetWriter, false),
                     context.ContainerId,
                     context.ItemId);
            }
                
            return dataProvidersStorage[context];
        }

        public void Delete(HostItemKey context)
        {
            if (dataProvidersStorage.ContainsKey(context))
            {
                // Storage removal goes through the provider before it is disposed. Providers must
                // implement IDisposable, or the cast throws.
                dataProvidersStorage[context].Delete();
                ((IDisposable)dataProvidersStorage[context]).Dispose();
                // The entry leaves the cache only after both calls succeed; if either throws, it
                // stays cached.
                dataProvidersStorage.Remove(context);
            }
        }

        public IDictionary<HostItemKey, IHealthDataProvider> GetExisting()
        {
            // Callers get a copy of the map, so later Delete calls don't change it, though the
            // provider objects are shared.
            return new Dictionary<HostItemKey, IHealthDataProvider> (dataProvidersStorage);
        }

        public void Dispose()
        {
            // The keys are first copied into a list because Delete removes entries from the
            // dictionary during the loop.
            foreach (var key in dataProvidersStorage.Keys.ToList())
            {
                Delete(key);
            }
        }
    }
}
