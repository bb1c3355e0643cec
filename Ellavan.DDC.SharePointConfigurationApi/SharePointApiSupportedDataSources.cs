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
    /// The data source id that monitoring plans carry for SharePointApi. The tree holds no value: the Guid is
    /// chosen here.
    /// </summary>
    public static class SharePointApiSupportedDataSources
    {
        public static readonly Guid Type = new Guid("d56ccf25-0b99-479c-84d2-285e36f9380e");
    }
}
