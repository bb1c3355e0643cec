/*
 * Carries the nullable MFAEnabled flag, tagged by its attribute as a usage statistics value.
 */
using Ellavan.Common.CollectorStatistics;

namespace Ellavan.O365.Spa.Sit.CollectUsageStatistics.Teams.Model
{
    public class TeamsSystemInformation
    {
        [StatisticsValue("MFAEnabled", "UsageActivityFrame")]
        public bool? MFAEnabled { get; set; }
    }
}
