// Part of Ellavan.DDC.SharePointOnlineConfigurationApi, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.SharePointOnlineConfigurationApi
{
    /// <summary>
    /// The plan item types the SharePointOnlineApi data source classifies; the type codes are chosen here.
    /// </summary>
    public class SharePointOnlineApiDdcSupportedMonitoringPlanItemTypes : DdcSupportedMonitoringPlanItemTypes
    {
        public SharePointOnlineApiDdcSupportedMonitoringPlanItemTypes()
            : base(new Dictionary<string, int>
        {
            { "sharepoint_online", 1 },
        })
        {
        }
    }
}
