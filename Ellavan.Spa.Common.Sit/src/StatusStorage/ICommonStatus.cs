/*
 * Extends the status client at the top level. It takes the map from each container to its host
 * items, hands out container and item status views, and records successful zero-session and
 * historical session imports for a container.
 */
namespace Ellavan.Spa.Common.Sit.StatusStorage
{
    using System;
    using System.Collections.Generic;
    using Ellavan.Spa.Common.Core.Configurations;

    internal interface ICommonStatus : IStatusClient
    {
        void SetAvailableContainers(IDictionary<Guid, IEnumerable<HostItemKey>> itemsByContainerMap);

        IContainerStatus GetContainerStatus(Guid containerId);

        IItemStatus GetItemStatus(HostItemKey itemKey);
        
        void AddZeroSessionImportSucceeded(Guid containerId, IEnumerable<HostItemKey> items);
        
        /// <summary>
        /// Unlike the zero-session variant, the historical variant also records the session date.
        /// </summary>
        void AddHistoricalSessionImportSucceeded(Guid containerId, IEnumerable<HostItemKey> items, DateTime sessionDateTime);
    }
}
