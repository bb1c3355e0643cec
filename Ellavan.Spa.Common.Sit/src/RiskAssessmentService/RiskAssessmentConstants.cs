/*
 * Holds the risk assessment service name and the metric names, each metric prefixed with SPA., as
 * compile-time string constants.
 */
namespace Ellavan.Spa.Common.Sit.RiskAssessmentService
{
    internal static class RiskAssessmentConstants
    {
        /// <summary>
        /// As a const, this value is copied into each calling assembly at compile time, so changing
        /// it requires rebuilding those assemblies; the same holds for the metric names.
        /// </summary>
        public const string RiskAssessmentServiceName = "RiskAssessment.RiskAssessmentRatesAccumulator";

        public static class MetricsNames
        {
            public const string BreakInheritanceSiteCollections = "SPA.BreakInheritanceSiteCollections";

            public const string EmptyGroups = "SPA.EmptyGroups";

            public const string ShareByLinkEnabledSiteCollections = "SPA.ShareByLinkEnabledSiteCollections";

            public const string AnonymousSharedSites = "SPA.AnonymousSharedSites";

            public const string EveryoneSharedObjects = "SPA.EveryoneSharedObjects";
        }
    }
}
