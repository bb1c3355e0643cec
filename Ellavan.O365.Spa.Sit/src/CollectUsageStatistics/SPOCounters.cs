/*
 * Holds the usage counters. Each one is nullable, so a count that was never set stays null rather
 * than reading as zero.
 */
using Ellavan.Common.CollectorStatistics;

namespace Ellavan.O365.Spa.Sit.CollectUsageStatistics
{
    public class SPOCounters
    {
        [StatisticsValue("AuditedFilesSize_mb", "UsageActivityFrame")]
        public int? AuditedFilesSize { get; set; }

        [StatisticsValue("TotalUserLicensesO365", "UsageActivityFrame")]
        public int? TotalUserLicenses { get; set; }

        [StatisticsValue("SiteCollectionsCount", "UsageActivityFrame")]
        public int? SiteCollectionsCount { get; set; }
    }
}
