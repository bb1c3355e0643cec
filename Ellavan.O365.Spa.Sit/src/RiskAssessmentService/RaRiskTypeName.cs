// Written from its caller (RaMetricsAggregator names the site collection metric it computes by this
// value's universal name): the risk metric names of the SharePoint Online snapshot, and their name
// as text, the same in every culture.
namespace Ellavan.O365.Spa.Sit.RiskAssessmentService
{
    internal enum RaRiskTypeName
    {
        ScBreakInheritanceScaled
    }

    internal static class RaRiskTypeNameExtensions
    {
        public static string ToStringUniversal(this RaRiskTypeName name)
        {
            return name.ToString();
        }
    }
}
