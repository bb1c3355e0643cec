/*
 * Holds which Teams metrics are enabled, copied from the common usage statistics settings.
 */
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.O365.Spa.Sit.Collect.Configuration
{
    public class StatisticsConfiguration
    {
        public UsageStatisticsConfiguration.TeamsMetrics EnabledTeamsMetrics { get; set; }
    }
}
