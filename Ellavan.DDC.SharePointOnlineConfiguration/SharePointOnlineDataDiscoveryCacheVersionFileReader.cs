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
    /// The SharePointOnline data source's cache version file, "SharePointOnline.CacheVersion.xml" (name chosen here: the tree names none), written
    /// empty from the template when missing.
    /// </summary>
    public class SharePointOnlineDataDiscoveryCacheVersionFileReader : DataClassificationCacheVersionReader
    {
        public SharePointOnlineDataDiscoveryCacheVersionFileReader(ILogWriter logWriter)
            : base("SharePointOnline.CacheVersion.xml", "<DataClassificationVersion />", logWriter)
        {
        }
    }
}
