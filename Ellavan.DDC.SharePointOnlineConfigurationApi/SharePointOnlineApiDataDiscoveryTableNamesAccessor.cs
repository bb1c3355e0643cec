// Part of Ellavan.DDC.SharePointOnlineConfigurationApi, missing from the tree; written from its callers (084 DataSourceProvider).
using Ellavan.DDC.SharePointConfiguration;

namespace Ellavan.DDC.SharePointOnlineConfigurationApi
{
    /// <summary>
    /// SharePoint Online API uses the same tables and procedures as SharePoint, in its own database.
    /// </summary>
    public class SharePointOnlineApiDataDiscoveryTableNamesAccessor : SharePointDataDiscoveryTableNamesAccessor
    {
    }
}
