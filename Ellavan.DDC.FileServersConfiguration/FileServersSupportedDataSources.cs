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
    /// The data source id that monitoring plans carry for FileServers: the File Servers audited system of
    /// 028's CollectorTextLookup, which FSCRLib's CollectorConfigLoader writes under too.
    /// </summary>
    public static class FileServersSupportedDataSources
    {
        public static readonly Guid Type = new Guid("{285BDBE2-1007-477d-9DF7-DB01E4B72221}");
    }
}
