/*
 * String constants holding a risk assessment service name and the metric names.
 */
namespace Ellavan.Spa.Sit.RiskAssessmentService
{
    static class RiskAssessmentConstants
    {
        public const string RiskAssessmentServiceName = "RiskAssessment.RiskAssessmentRatesAccumulator";        

        /// <summary>
        /// Five metric name constants, all sharing the "SPA." prefix, matched as plain strings.
        /// </summary>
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
