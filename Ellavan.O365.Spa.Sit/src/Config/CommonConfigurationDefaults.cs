/*
 * Builds the fallback CommonConfiguration that ConfigurationProviderFactory hands to the
 * configuration extractor. It holds the default lock status, an empty certificate location map,
 * fixed timeouts, risk assessment proxy numbers and a usage statistics block with a seven-day
 * interval and five Teams metrics.
 */
using Ellavan.Spa.Common.Sit.Config;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Config
{
    internal static class CommonConfigurationDefaults
    {
        /// <summary>
        /// Built once, when the class is first used, and Pattern returns this same instance on
        /// every call rather than a new copy. The Teams metrics are joined with bitwise OR, so the
        /// result is a flag set with exactly these five flags on.
        /// </summary>
        private static readonly CommonConfiguration s_Pattern =
            new CommonConfiguration(
                LockStatus.Default,
                new Dictionary<string, CertLocation>(),
                new Timeouts(
                    TimeSpan.FromSeconds(10),
                    TimeSpan.FromHours(3),
                    TimeSpan.FromDays(1),
                    TimeSpan.FromDays(3),
                    TimeSpan.FromSeconds(10)),
                null,
                new RiskAssessmentConfiguration(new RiskAssessmentProxySettings(10, 60, 60, 60)),
                new UsageStatisticsConfiguration(
                    false, 
                    TimeSpan.FromDays(7), // Interval in which statistics should be collected and sent
                    UsageStatisticsConfiguration.TeamsMetrics.OneOnOneChatClassificationRefiners | UsageStatisticsConfiguration.TeamsMetrics.ChatClassificationRefiners | UsageStatisticsConfiguration.TeamsMetrics.PrivateChannelClassificationRefiners | UsageStatisticsConfiguration.TeamsMetrics.SharedChannelClassificationRefiners | UsageStatisticsConfiguration.TeamsMetrics.TeamClassificationRefiners) // List of Teams metrics that should be collected
            );

        public static CommonConfiguration Pattern => s_Pattern;
    }
}
