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
    /// The SharePointApi data source's state-in-time session cache file, "SharePointApi.SitSessionCache.xml" (name chosen here: the tree names none), written
    /// empty from the template when missing.
    /// </summary>
    public class SharePointApiSitSessionCacheDataReader : SitSessionCacheDataReader
    {
        public SharePointApiSitSessionCacheDataReader(ILogWriter logWriter)
            : base("SharePointApi.SitSessionCache.xml", "<SitStatuses />", logWriter)
        {
        }
    }
}
