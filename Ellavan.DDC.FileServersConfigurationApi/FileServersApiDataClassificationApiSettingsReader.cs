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
    /// Reads the classification API endpoint for the FileServersApi data source (the base reads the shared
    /// endpoint node of the configuration store).
    /// </summary>
    public class FileServersApiDataClassificationApiSettingsReader : DataClassificationApiSettingsReader
    {
        public FileServersApiDataClassificationApiSettingsReader(ILogWriter logWriter)
        {
        }
    }
}
