namespace Ellavan.Common.AzureApi.GraphApi
{
   /// <summary>
   /// Kind of app registration to create.
   /// </summary>
   public enum ApplicationType
    {
        Native,
        Web,
        // The permission application of Ellavan.Common.AzureAPIHelper (AadPermissionApplicationSource).
        Permission
    }
}
