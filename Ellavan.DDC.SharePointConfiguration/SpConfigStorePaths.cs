namespace Ellavan.DDC.SharePointConfiguration
{
    /// <summary>
    /// Configuration store names of the SharePoint data source (written from its callers). A
    /// SharePoint farm scope item carries the type "sharepoint_farm", the type 142
    /// (Ellavan.Spa.Common.Core.Configuration, Nodes/Roots.cs CacheItem.Type) gives farm items
    /// beside the configured scope items.
    /// </summary>
    public static class SpConfigStorePaths
    {
        public static readonly string ScopeItemSharePointFarmType = "sharepoint_farm";
    }
}
