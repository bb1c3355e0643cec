using System.Collections.Generic;
using Ellavan.Common.Sit.Provider;

namespace Ellavan.Common.Sit.Storage.Proxy.Provider
{
    // Lost from the decompiled tree; written from its caller (060 BaseSitManagerServiceFactory).
    public static class StorageStateProviderExtensions
    {
        /// <summary>
        /// A provider of the storage's current state: each Get reads GetCurrentState anew.
        /// </summary>
        public static IProvider<IReadOnlyDictionary<TContext, T>> AdaptStorageState<TContext, T>(this IStorage<TContext, T> storage)
        {
            return new ProviderFunction<IReadOnlyDictionary<TContext, T>>(storage.GetCurrentState);
        }
    }
}
