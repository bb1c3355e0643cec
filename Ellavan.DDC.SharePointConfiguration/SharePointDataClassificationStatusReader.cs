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
    /// The SharePoint data source's classification status file, "SharePoint.Status.xml" (name chosen here: the tree names none), written
    /// empty from the template when missing.
    /// </summary>
    public class SharePointDataClassificationStatusReader : DataClassificationStatusReader
    {
        public SharePointDataClassificationStatusReader(ILogWriter logWriter)
            : base("SharePoint.Status.xml", "<DataClassificationStatus />", logWriter)
        {
        }
    }
}
