/*
 * Adapts the farm audit-item tree builder to the statistics collector interface. Web application
 * lookup is handed to the base class, and the constructor passes all of its arguments through to
 * the base.
 */
using System;
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    class SPAFarmStatisticsCollector : AuditItemTreeFarmBuilder, IStatisticsSharePointAuditedItemsCollector
    {
        // The constructor StatisticsAuditedItemsCollector calls, lost from the decompiled file.
        public SPAFarmStatisticsCollector(ISharePointDataService dataService, IAuditItemFactory auditItemFactory, IEnumerable<CustomAuditItem> excludedItems, bool auditAll, bool auditCentralAdmins, CancellationToken cancellationToken)
            : base(dataService, auditItemFactory, excludedItems, auditAll, auditCentralAdmins, new Ellavan.Common.Sit.Cancellation.CancellationToken(cancellationToken))
        {
        }

        /// <summary>
        /// Returns the base class's web application items for the given container, with no
        /// filtering of its own.
        /// </summary>
        public IEnumerable<WebAppAuditItem> GetWebApps(Guid containerId)
        {            
            return GetWebAppItems(containerId);
        }
    }
}
