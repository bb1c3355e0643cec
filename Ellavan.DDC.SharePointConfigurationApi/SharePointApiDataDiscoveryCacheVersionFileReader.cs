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
    /// The SharePointApi data source's cache version file, "SharePointApi.CacheVersion.xml" (name chosen here: the tree names none), written
    /// empty from the template when missing.
    /// </summary>
    public class SharePointApiDataDiscoveryCacheVersionFileReader : DataClassificationCacheVersionReader
    {
        public SharePointApiDataDiscoveryCacheVersionFileReader(ILogWriter logWriter)
            : base("SharePointApi.CacheVersion.xml", "<DataClassificationVersion />", logWriter)
        {
        }
    }
}
