// Part of Ellavan.DDC.FileServersConfigurationApi, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;
using Ellavan.DDC.FileServersCore;

namespace Ellavan.DDC.FileServersConfigurationApi
{
    /// <summary>
    /// Reads the file servers objects from the classification API; they carry the file servers
    /// source type id of 080's query builder.
    /// </summary>
    public class FileServersApiDataClassificationApiDataReader : DataClassificationApiDataReader<DataClassificationObject>
    {
        public FileServersApiDataClassificationApiDataReader(
            DataDiscoveryConfiguration configuration,
            IDataDiscoveryTableNamesAccessor tableNamesAccessor,
            IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder,
            ILogWriter logWriter,
            DataClassificationApiSettings apiSettingsConfiguration,
            IDataClassificationApiStatusReader apiStatusReader)
            : base(configuration, tableNamesAccessor, dcObjectTypesQueryBuilder, logWriter, apiSettingsConfiguration, apiStatusReader)
        {
        }

        protected override int TypeId
        {
            get { return FileServersDcObjectTypesQueryBuilder.SourceTypeId; }
        }
    }
}
