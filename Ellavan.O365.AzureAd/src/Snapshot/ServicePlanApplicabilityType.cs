/*
 * Whether a service plan applies to a user or to the company; User is the default.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    public enum ServicePlanApplicabilityType
    {
        User,

        Company
    }
}
