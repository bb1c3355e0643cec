namespace Ellavan.Common.AzureApi.ManagementApi
{
   /// <summary>
   /// Management activity subscription kinds; Unknown covers unrecognised values.
   /// </summary>
   public enum SubscriptionType
    {
        AzureActiveDirectory,
        Exchange,
        SharePoint,
        General,
        Unknown,
        // The subscription 120 (Ellavan.O365.Spa.Core, SharePoint Online auditing) registers: the
        // SharePoint audit content.
        Office365 = SharePoint
    }
}
