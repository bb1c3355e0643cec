// Part of Ellavan.DDC.FileServersConfiguration, missing from the tree; written from its callers (084 DataSourceProvider, 088 UpdateHelperFactory).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.FileServersConfiguration
{
    /// <summary>
    /// The FileServers data source's trace file, Tracing\&lt;assembly&gt;_FileServers.log under the folder given
    /// (the suffix "FileServers" is chosen here).
    /// </summary>
    public class FileServersLogWriter : FileLogWriter
    {
        public FileServersLogWriter(string folderPath, RichTraceLevel richTraceLevel)
            : base(folderPath, richTraceLevel, "FileServers")
        {
        }
    }
}
