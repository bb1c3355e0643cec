namespace Ellavan.Spa.Sit.StatusStorage.Provider
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.ContextProvider;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Core.Logging;
    using Ellavan.Spa.Common.Provider;
    using Ellavan.Spa.Common.Sit.StatusStorage;
    using Ellavan.Spa.Common.Sit.StatusStorage.Entity;

    /// <summary>
    /// Collector items statuses access.
    /// </summary>
    internal class ItemsStatusProvider : IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>>
    {
        private readonly IProvider<CommonStatus> storage;

        /// <summary>
        /// Initializes a new instance of the Ellavan.Spa.Sit.StatusStorage.Provider.ItemsStatusProvider class
        /// with necessary services.
        /// </summary>
        /// <param name="storage">Container's status storage provider.</param>
        public ItemsStatusProvider(IProvider<CommonStatus> storage)
        {
            this.storage = Throw.IfNullElseReturn(storage, nameof(storage));
        }

        /// <summary>
        /// Gets items status values for container you provided.
        /// </summary>
        /// <param name="containerName">Container name to filter items by.</param>
        /// <returns>Items statuses values for container you provided.</returns>
        public Dictionary<HostItemKey, LogEventLevel> Get(string containerName)
        {
            // The null check and the container filter happen inside the helper, since a missing
            // record is passed through unchecked.
            var itemsLevels = StatusStorageHelper.GetItemLevelMap(this.storage.Get(), containerName);

            // Each stored level becomes a log level and the keys stay unchanged; the result is a
            // new dictionary that callers may change freely.
            return itemsLevels.ToDictionary(x => x.Key, x => StatusStorageHelper.Convert(x.Value));
        }
    }
}
