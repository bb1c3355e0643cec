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
    /// The SharePointOnlineApi data source's trace file, Tracing\&lt;assembly&gt;_SharePointOnlineApi.log under the folder given
    /// (the suffix "SharePointOnlineApi" is chosen here).
    /// </summary>
    public class SharePointOnlineApiLogWriter : FileLogWriter
    {
        public SharePointOnlineApiLogWriter(string folderPath, RichTraceLevel richTraceLevel)
            : base(folderPath, richTraceLevel, "SharePointOnlineApi")
        {
        }
    }
}
