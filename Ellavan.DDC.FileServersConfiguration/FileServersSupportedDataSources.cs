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
    /// The data source id that monitoring plans carry for FileServers. The tree holds no value: the Guid is
    /// chosen here.
    /// </summary>
    public static class FileServersSupportedDataSources
    {
        public static readonly Guid Type = new Guid("1d288208-835b-420b-b904-25757d745326");
    }
}
