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
    /// The SharePointApi data source's trace file, Tracing\&lt;assembly&gt;_SharePointApi.log under the folder given
    /// (the suffix "SharePointApi" is chosen here).
    /// </summary>
    public class SharePointApiLogWriter : FileLogWriter
    {
        public SharePointApiLogWriter(string folderPath, RichTraceLevel richTraceLevel)
            : base(folderPath, richTraceLevel, "SharePointApi")
        {
        }
    }
}
