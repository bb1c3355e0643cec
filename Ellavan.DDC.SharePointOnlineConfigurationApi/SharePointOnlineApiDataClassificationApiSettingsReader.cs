// Part of Ellavan.DDC.SharePointOnlineConfigurationApi, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.SharePointOnlineConfigurationApi
{
    /// <summary>
    /// Reads the classification API endpoint for the SharePointOnlineApi data source (the base reads the shared
    /// endpoint node of the configuration store).
    /// </summary>
    public class SharePointOnlineApiDataClassificationApiSettingsReader : DataClassificationApiSettingsReader
    {
        public SharePointOnlineApiDataClassificationApiSettingsReader(ILogWriter logWriter)
        {
        }
    }
}
