/*
 * Usage statistics collector scoped to the included web applications. It inherits tree building
 * from AuditItemTreeWebAppBuilder, driven by the included web application URLs and excluded items.
 * It exposes the resulting items through IStatisticsSharePointAuditedItemsCollector.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Sit.CollectUsageStatistics.StatisticsItemsBuilder;

internal class SPAWebAppsStatisticsCollector : AuditItemTreeWebAppBuilder, 
    IStatisticsSharePointAuditedItemsCollector
{
    // The constructor StatisticsAuditedItemsCollector calls, lost from the decompiled file.
    public SPAWebAppsStatisticsCollector(ISharePointDataService dataService, IAuditItemFactory auditItemFactory, IEnumerable<string> includedWebApps, IEnumerable<CustomAuditItem> excludedItems, CancellationToken cancellationToken)
        : base(dataService, auditItemFactory, includedWebApps, excludedItems, new Ellavan.Common.Sit.Cancellation.CancellationToken(cancellationToken))
    {
    }

    /// <summary>
    /// Returns the base builder's GetWebAppItems result for the domain GUID without adding any
    /// filtering of its own.
    /// </summary>
    public IEnumerable<WebAppAuditItem> GetWebApps(Guid domain)
    {
        return GetWebAppItems(domain);
    }
}
