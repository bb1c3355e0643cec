/*
 * A single lookup from a Guid argument to a sequence of WebAppAuditItem entries.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Sit.Host;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    interface IStatisticsSharePointAuditedItemsCollector
    {
        IEnumerable<WebAppAuditItem> GetWebApps(Guid arg);
    }
}
