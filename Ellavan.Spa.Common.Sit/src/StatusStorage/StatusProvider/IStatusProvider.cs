/*
 * Reports LogEventLevel values for the whole system, per container and per item, and lists the
 * failed items. Mail status is read per container and cleared by passing the level that was sent.
 * Container ids are passed as strings here, not as Guid.
 */
namespace Ellavan.Spa.Common.Sit.StatusStorage.StatusProvider
{
    using Ellavan.Spa.Common.Core.Logging;
    using System.Collections.Generic;
    using Ellavan.Spa.Common.Core.Configurations;

    /// <summary>
    /// Provides status of items collection.
    /// </summary>
    public interface IStatusProvider
    {
        LogEventLevel GetCommonStatus();

        LogEventLevel GetContainerStatus(string containerId);

        Dictionary<HostItemKey, LogEventLevel> GetItemsLevelMap(string containerId);

        LogEventLevel GetContainerMailStatus(string containerId);

        void ClearContainerMailStatus(string containerId, LogEventLevel sendedStatus);

        List<HostItemKey> GetFailedItems(string containerId);
    }
}
