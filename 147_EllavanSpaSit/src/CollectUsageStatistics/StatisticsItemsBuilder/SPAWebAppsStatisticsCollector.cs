using System;
using System.Collections.Generic;
using Common.Logging;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Sit.CollectUsageStatistics.StatisticsItemsBuilder;

/// <summary>
/// Exposes the web-application-based tree builder's web application items through the statistics
/// collector interface.
/// </summary>
internal class SPAWebAppsStatisticsCollector : AuditItemTreeWebAppBuilder, 
    IStatisticsSharePointAuditedItemsCollector
{
    public IEnumerable<WebAppAuditItem> GetWebApps(Guid domain)
    {
        return GetWebAppItems(domain);
    }
}
