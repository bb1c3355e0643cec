// Part of Ellavan.DDC.SharePointConfiguration, missing from the tree; written from its callers (084 DataSourceProvider, 088 UpdateHelperFactory).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.SharePointConfiguration
{
    /// <summary>
    /// The plan item types the SharePoint data source classifies; the type codes are chosen here.
    /// </summary>
    public class SharePointDdcSupportedMonitoringPlanItemTypes : DdcSupportedMonitoringPlanItemTypes
    {
        public SharePointDdcSupportedMonitoringPlanItemTypes()
            : base(new Dictionary<string, int>
        {
            { SpConfigStorePaths.ScopeItemSharePointFarmType, 1 },
        })
        {
        }
    }
}
