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
    /// What the FileServers data source supports: incremental updates and the state-in-time upload (both on,
    /// chosen here: the tree holds no value).
    /// </summary>
    public class FileServersDataSourceSupportedProperties : IDataDiscoveryDataSourceSupportedProperties
    {
        public bool HasIncrementalUpdate
        {
            get { return true; }
        }

        public bool HasSitUpload
        {
            get { return true; }
        }
    }
}
