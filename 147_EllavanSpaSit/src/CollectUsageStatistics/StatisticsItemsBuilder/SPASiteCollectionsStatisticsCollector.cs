using System;
using System.Collections.Generic;
using Common.Logging;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Sit.CollectUsageStatistics.StatisticsItemsBuilder;

/// <summary>
/// Exposes the site-based tree builder's web application items through the statistics collector
/// interface.
/// </summary>
internal class SPASiteCollectionsStatisticsCollector : AuditItemTreeSiteBuilder,
    IStatisticsSharePointAuditedItemsCollector
{
    public IEnumerable<WebAppAuditItem> GetWebApps(Guid domain)
    {
        return GetWebAppItems(domain);
    }
}
