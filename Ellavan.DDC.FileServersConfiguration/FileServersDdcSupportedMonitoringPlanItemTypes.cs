// Part of Ellavan.DDC.FileServersConfiguration, missing from the tree; written from its callers (084 DataSourceProvider, 088 UpdateHelperFactory).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.FileServersConfiguration
{
    /// <summary>
    /// The plan item types the FileServers data source classifies; the type codes are chosen here.
    /// </summary>
    public class FileServersDdcSupportedMonitoringPlanItemTypes : DdcSupportedMonitoringPlanItemTypes
    {
        public FileServersDdcSupportedMonitoringPlanItemTypes()
            : base(new Dictionary<string, int>
        {
            { ConfigStorePaths.ScopeItemFileShareType, 1 },
            { ConfigStorePaths.ScopeItemComputerType, 2 },
            { ConfigStorePaths.ScopeItemCelerraType, 3 },
            { ConfigStorePaths.ScopeItemIsilonType, 4 },
            { ConfigStorePaths.ScopeItemNetAppType, 5 },
            { ConfigStorePaths.ScopeItemNutanixComputerType, 6 },
            { ConfigStorePaths.ScopeItemSynologyComputerType, 7 },
            { ConfigStorePaths.ScopeItemQumuloComputerType, 8 },
        })
        {
        }
    }
}
