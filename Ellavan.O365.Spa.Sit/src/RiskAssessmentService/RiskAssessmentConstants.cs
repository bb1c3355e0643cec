namespace Ellavan.O365.Spa.Sit.RiskAssessmentService {
    /// <summary>
    /// List of used metrics in platform
    /// </summary>
    internal static class RiskAssessmentConstants {
        public static class MetricsNames {
            /// <summary>
            /// The metric name is a fixed string that must match the platform's name.
            /// </summary>
            public const string BreakInheritanceSiteCollections = "SPO.BreakInheritanceSiteCollections";
        }
    }
}
