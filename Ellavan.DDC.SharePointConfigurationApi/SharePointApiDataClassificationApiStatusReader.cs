// Part of Ellavan.DDC.SharePointConfigurationApi, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.SharePointConfigurationApi
{
    /// <summary>
    /// The SharePointApi data source's classification API status file, "SharePointApi.ApiStatus.xml" (name chosen here: the tree names none), written
    /// empty from the template when missing.
    /// </summary>
    public class SharePointApiDataClassificationApiStatusReader : DataClassificationApiStatusReader
    {
        public SharePointApiDataClassificationApiStatusReader(ILogWriter logWriter)
            : base("SharePointApi.ApiStatus.xml", "<DDCApiStatus />", logWriter)
        {
        }
    }
}
