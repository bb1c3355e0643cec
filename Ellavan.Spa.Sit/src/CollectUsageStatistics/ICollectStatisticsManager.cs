/*
 * Statistics manager contract; CollectStatistics and UpdateConfiguration, which takes a collection
 * of HostItemKey items, both accept a CancellationToken.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    public interface ICollectStatisticsManager
    {
        void CollectStatistics(CancellationToken cancellationToken);
        void UpdateConfiguration(ICollection<HostItemKey> items, CancellationToken cancellationToken);
    }
}
