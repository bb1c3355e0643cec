// Part of Ellavan.DDC.FileServersConfiguration, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.FileServersConfiguration
{
    /// <summary>
    /// Writes the FileServers object counts per class into the tables the accessor names.
    /// </summary>
    public class FileServersObjectsCountByClassesDataWriter : ObjectsCountByClassesDataWriter
    {
        public FileServersObjectsCountByClassesDataWriter(IDataDiscoveryTableNamesAccessor tableNamesAccessor)
            : base(tableNamesAccessor)
        {
        }
    }
}
