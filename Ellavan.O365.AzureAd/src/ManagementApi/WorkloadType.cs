/*
 * Two workload kinds; Exchange is first, so it is the zero default.
 */
namespace Ellavan.O365.AzureAd.ManagementApi
{
    public enum WorkloadType
    {
        Exchange,
        AzureActiveDirectory
    }
}
