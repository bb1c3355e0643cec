// Part of Ellavan.DDC.SharePointOnlineConfiguration, missing from the tree; written from its callers (084 DataSourceProvider).
using Ellavan.DDC.SharePointConfiguration;

namespace Ellavan.DDC.SharePointOnlineConfiguration
{
    /// <summary>
    /// SharePoint Online uses the same tables and procedures as on-premises SharePoint, in its own
    /// database.
    /// </summary>
    public class SharePointOnlineDataDiscoveryTableNamesAccessor : SharePointDataDiscoveryTableNamesAccessor
    {
    }
}
