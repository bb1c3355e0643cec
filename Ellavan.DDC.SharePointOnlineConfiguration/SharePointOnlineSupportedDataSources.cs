// Part of Ellavan.DDC.SharePointOnlineConfiguration, missing from the tree; written from its callers (084 DataSourceProvider, 088 UpdateHelperFactory).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.SharePointOnlineConfiguration
{
    /// <summary>
    /// The data source id that monitoring plans carry for SharePointOnline. The tree holds no value: the Guid is
    /// chosen here.
    /// </summary>
    public static class SharePointOnlineSupportedDataSources
    {
        public static readonly Guid Type = new Guid("8ae419ec-e7f6-4726-bf0f-ccc515dfa39c");
    }
}
