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
    /// Watches the file servers data source's state-in-time status node in the configuration store
    /// and raises on each creation, change or drop there (the base rule).
    /// </summary>
    public class FileServersSitStatusSubscription : ConfigurationSubscriptionBase
    {
        public FileServersSitStatusSubscription(Guid supportedDataSourceType, ILogWriter logWriter)
            : base(SitSessionDataReader.ReadSitStatusNodePath(supportedDataSourceType), logWriter)
        {
        }
    }
}
