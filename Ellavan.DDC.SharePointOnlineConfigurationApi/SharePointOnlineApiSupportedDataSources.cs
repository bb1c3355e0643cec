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
    /// The data source id that monitoring plans carry for SharePointOnlineApi. The tree holds no value: the Guid is
    /// chosen here.
    /// </summary>
    public static class SharePointOnlineApiSupportedDataSources
    {
        public static readonly Guid Type = new Guid("d755bb23-1a6d-4a06-9b39-4f96d54f5e6a");
    }
}
