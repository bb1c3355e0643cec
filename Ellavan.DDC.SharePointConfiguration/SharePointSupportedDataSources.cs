// Part of Ellavan.DDC.SharePointConfiguration, missing from the tree; written from its callers (084 DataSourceProvider, 088 UpdateHelperFactory).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.SharePointConfiguration
{
    /// <summary>
    /// The data source id that monitoring plans carry for SharePoint. The tree holds no value: the Guid is
    /// chosen here.
    /// </summary>
    public static class SharePointSupportedDataSources
    {
        public static readonly Guid Type = new Guid("d78b489b-7fcc-4065-a2cf-3f13448abc05");
    }
}
