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
    /// The SharePointOnline data source's trace file, Tracing\&lt;assembly&gt;_SharePointOnline.log under the folder given
    /// (the suffix "SharePointOnline" is chosen here).
    /// </summary>
    public class SharePointOnlineLogWriter : FileLogWriter
    {
        public SharePointOnlineLogWriter(string folderPath, RichTraceLevel richTraceLevel)
            : base(folderPath, richTraceLevel, "SharePointOnline")
        {
        }
    }
}
