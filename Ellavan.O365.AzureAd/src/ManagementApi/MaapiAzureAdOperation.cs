/*
 * Operation kinds that IAdAuditEventReader uses to select stored events: modify, add or remove.
 */
namespace Ellavan.O365.AzureAd.ManagementApi
{
    public enum MaapiAzureAdOperation
    {
        Modify,
        Add,
        Remove
    }
}
