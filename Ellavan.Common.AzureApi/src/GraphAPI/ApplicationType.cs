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
        Permission,
        // The names 120 (Ellavan.O365.Spa.Core) gives its apps: the public (native) client it signs
        // users in through (SpoAppMetaData, SpoSitNativeAppMetadata), the app that signs in with a
        // secret (SpoAppSecretMetaData) and its web app; installed as the native and web apps are.
        O365 = Native,
        O365_optimized = Web,
        WebApp = Web
    }
}
