// Part of Ellavan.DDC.SharePointOnlineConfiguration, missing from the tree; written from its callers (084 DataSourceProvider).
using System.Collections.Generic;
using Ellavan.DataClassification.Core;
using Ellavan.DDC.SharePointCore;

namespace Ellavan.DDC.SharePointOnlineConfiguration
{
    /// <summary>
    /// SharePoint Online plan items compare as SharePoint items do (by their mapping source).
    /// Any other item type throws KeyNotFoundException, as the SharePoint factory does.
    /// </summary>
    public class SharePointOnlineMonitoringPlanItemEqualityComparerFactory : IMonitoringPlanItemEqualityComparerFactory
    {
        private static readonly Dictionary<string, IMonitoringPlanItemsMappingEqualityComparer> Comparers = new Dictionary<string, IMonitoringPlanItemsMappingEqualityComparer>
        {
            { "sharepoint_online", new SharePointItemMappingSourceEqualityComparer() }
        };

        public IMonitoringPlanItemsMappingEqualityComparer EqualityComparer(string itemType) => Comparers[itemType];
    }
}
