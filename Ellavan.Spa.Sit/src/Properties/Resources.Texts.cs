namespace Ellavan.Spa.Sit.Properties
{
    // The strings the collector (Collect/SitCollector.cs) reads by name besides those of
    // Resources.Designer.cs; they come from the same resource table (Resources.resx).
    internal partial class Resources
    {
        internal static string BeginCollectSiteAction => ResourceManager.GetString("BeginCollectSiteAction", resourceCulture);

        internal static string BeginCollectSiteCollectionEnumerationFormat => ResourceManager.GetString("BeginCollectSiteCollectionEnumerationFormat", resourceCulture);

        internal static string CannotDisposeFormat => ResourceManager.GetString("CannotDisposeFormat", resourceCulture);

        internal static string FailedToExecuteActionFormat => ResourceManager.GetString("FailedToExecuteActionFormat", resourceCulture);

        internal static string Farm => ResourceManager.GetString("Farm", resourceCulture);

        internal static string GetAllObjectsActionFormat => ResourceManager.GetString("GetAllObjectsActionFormat", resourceCulture);

        internal static string GetObjectActionFormat => ResourceManager.GetString("GetObjectActionFormat", resourceCulture);

        internal static string GetSingleObjectActionFormat => ResourceManager.GetString("GetSingleObjectActionFormat", resourceCulture);

        internal static string GetWebApplicationAction => ResourceManager.GetString("GetWebApplicationAction", resourceCulture);

        internal static string ObjectReceivedSuccessfullyFormat => ResourceManager.GetString("ObjectReceivedSuccessfullyFormat", resourceCulture);

        internal static string OperationCanceledByUser => ResourceManager.GetString("OperationCanceledByUser", resourceCulture);

        internal static string OperationCanceledMessage => ResourceManager.GetString("OperationCanceledMessage", resourceCulture);

        internal static string SiteCollection => ResourceManager.GetString("SiteCollection", resourceCulture);

        internal static string SiteContent => ResourceManager.GetString("SiteContent", resourceCulture);

        internal static string SkipFailedToCollectSiteCollectionError => ResourceManager.GetString("SkipFailedToCollectSiteCollectionError", resourceCulture);

        internal static string WebApplication => ResourceManager.GetString("WebApplication", resourceCulture);

        internal static string WebSite => ResourceManager.GetString("WebSite", resourceCulture);

    }
}
