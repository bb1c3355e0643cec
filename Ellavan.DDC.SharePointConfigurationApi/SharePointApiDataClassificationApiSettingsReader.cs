// Part of Ellavan.DDC.SharePointConfigurationApi, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.SharePointConfigurationApi
{
    /// <summary>
    /// Reads the classification API endpoint for the SharePointApi data source (the base reads the shared
    /// endpoint node of the configuration store).
    /// </summary>
    public class SharePointApiDataClassificationApiSettingsReader : DataClassificationApiSettingsReader
    {
        public SharePointApiDataClassificationApiSettingsReader(ILogWriter logWriter)
        {
        }
    }
}
