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
    /// The SharePointOnlineApi data source's classification API status file, "SharePointOnlineApi.ApiStatus.xml" (name chosen here: the tree names none), written
    /// empty from the template when missing.
    /// </summary>
    public class SharePointOnlineApiDataClassificationApiStatusReader : DataClassificationApiStatusReader
    {
        public SharePointOnlineApiDataClassificationApiStatusReader(ILogWriter logWriter)
            : base("SharePointOnlineApi.ApiStatus.xml", "<DDCApiStatus />", logWriter)
        {
        }
    }
}
