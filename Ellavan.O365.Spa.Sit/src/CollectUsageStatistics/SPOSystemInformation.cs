/*
 * Carries the app-auth flag, which is reported under the statistic name MFAEnabled.
 */
using Ellavan.Common.CollectorStatistics;

namespace Ellavan.O365.Spa.Sit.CollectUsageStatistics
{
    public class SPOSystemInformation
    {
        [StatisticsValue("MFAEnabled", "UsageActivityFrame")]
        public bool? AppAuthEnabled { get; set; }
    }
}
