// Part of Ellavan.DDC.SharePointConfigurationApi, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;
using Ellavan.DDC.SharePointConfiguration;

namespace Ellavan.DDC.SharePointConfigurationApi
{
    /// <summary>
    /// The plan item types the SharePointApi data source classifies; the type codes are chosen here.
    /// </summary>
    public class SharePointApiDdcSupportedMonitoringPlanItemTypes : DdcSupportedMonitoringPlanItemTypes
    {
        public SharePointApiDdcSupportedMonitoringPlanItemTypes()
            : base(new Dictionary<string, int>
        {
            { SpConfigStorePaths.ScopeItemSharePointFarmType, 1 },
        })
        {
        }
    }
}
