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
    /// The SharePointOnline data source's state-in-time session cache file, "SharePointOnline.SitSessionCache.xml" (name chosen here: the tree names none), written
    /// empty from the template when missing.
    /// </summary>
    public class SharePointOnlineSitSessionCacheDataReader : SitSessionCacheDataReader
    {
        public SharePointOnlineSitSessionCacheDataReader(ILogWriter logWriter)
            : base("SharePointOnline.SitSessionCache.xml", "<SitStatuses />", logWriter)
        {
        }
    }
}
