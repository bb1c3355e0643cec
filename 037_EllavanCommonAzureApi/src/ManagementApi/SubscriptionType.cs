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
        Unknown
    }
}
