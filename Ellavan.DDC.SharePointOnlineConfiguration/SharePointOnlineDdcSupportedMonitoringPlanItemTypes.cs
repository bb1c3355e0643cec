// Part of Ellavan.DDC.SharePointOnlineConfiguration, missing from the tree; written from its callers (084 DataSourceProvider, 088 UpdateHelperFactory).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.SharePointOnlineConfiguration
{
    /// <summary>
    /// The plan item types the SharePointOnline data source classifies; the type codes are chosen here.
    /// </summary>
    public class SharePointOnlineDdcSupportedMonitoringPlanItemTypes : DdcSupportedMonitoringPlanItemTypes
    {
        public SharePointOnlineDdcSupportedMonitoringPlanItemTypes()
            : base(new Dictionary<string, int>
        {
            { "sharepoint_online", 1 },
        })
        {
        }
    }
}
