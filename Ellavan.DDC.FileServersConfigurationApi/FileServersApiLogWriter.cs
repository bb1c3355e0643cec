// Part of Ellavan.DDC.FileServersConfigurationApi, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.FileServersConfigurationApi
{
    /// <summary>
    /// The FileServersApi data source's trace file, Tracing\&lt;assembly&gt;_FileServersApi.log under the folder given
    /// (the suffix "FileServersApi" is chosen here).
    /// </summary>
    public class FileServersApiLogWriter : FileLogWriter
    {
        public FileServersApiLogWriter(string folderPath, RichTraceLevel richTraceLevel)
            : base(folderPath, richTraceLevel, "FileServersApi")
        {
        }
    }
}
