// Part of Ellavan.DDC.SharePointConfiguration, missing from the tree; written from its callers (084 DataSourceProvider, 088 UpdateHelperFactory).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.SharePointConfiguration
{
    /// <summary>
    /// The SharePoint data source's trace file, Tracing\&lt;assembly&gt;_SharePoint.log under the folder given
    /// (the suffix "SharePoint" is chosen here).
    /// </summary>
    public class SharePointLogWriter : FileLogWriter
    {
        public SharePointLogWriter(string folderPath, RichTraceLevel richTraceLevel)
            : base(folderPath, richTraceLevel, "SharePoint")
        {
        }
    }
}
