using System;
using System.Collections.Generic;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    /// <summary>
    /// Exposes the web applications of a farm container through the statistics collector interface
    /// by reusing the tree builder's lookup.
    /// </summary>
    class SPAFarmStatisticsCollector : AuditItemTreeFarmBuilder, IStatisticsSharePointAuditedItemsCollector
    {
        public IEnumerable<WebAppAuditItem> GetWebApps(Guid containerId)
        {            
            return GetWebAppItems(containerId);
        }
    }
}
