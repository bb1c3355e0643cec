// Part of Ellavan.DDC.SharePointOnlineConfigurationApi, missing from the tree; written from its callers (084 DataSourceProvider).
using Ellavan.DDC.SharePointOnlineConfiguration;

namespace Ellavan.DDC.SharePointOnlineConfigurationApi
{
    /// <summary>
    /// SharePoint Online API plan items compare as SharePoint Online items do.
    /// </summary>
    public class SharePointOnlineApiMonitoringPlanItemEqualityComparerFactory : SharePointOnlineMonitoringPlanItemEqualityComparerFactory
    {
    }
}
