namespace Ellavan.Common.AzureApi.GraphApi
{
   /// <summary>
   /// Kind of app registration to create.
   /// </summary>
   public enum ApplicationType
    {
        Native,
        Web
    }
}
