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
    /// The FileServers data source's classification status file, "FileServers.Status.xml" (name chosen here: the tree names none), written
    /// empty from the template when missing.
    /// </summary>
    public class FileServersDataClassificationStatusReader : DataClassificationStatusReader
    {
        public FileServersDataClassificationStatusReader(ILogWriter logWriter)
            : base("FileServers.Status.xml", "<DataClassificationStatus />", logWriter)
        {
        }
    }
}
