using System;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Makes the data matching parts for one log writer.
    /// </summary>
    public class DataMatcherFactory
    {
        private readonly ILogWriter _logWriter;

        public DataMatcherFactory(ILogWriter logWriter)
        {
            _logWriter = logWriter;
        }

        public IDataClassificationVersionValidator CreateVersionValidator(DataDiscoveryConfiguration configuration,
            IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> ddcCoreVersionReader,
            IDataClassificationSettingsReader<DataClassificationVersion> cacheVersionReader,
            IDataClassificationSettingsWriter<DataClassificationVersion> cacheVersionWriter)
        {
            return new DataClassificationVersionValidator(configuration, cacheVersionReader, cacheVersionWriter, ddcCoreVersionReader);
        }

        /// <summary>
        /// The scan runs only while the configuration and cache versions agree (ServiceWorkerController).
        /// </summary>
        public IWorkerController CreateWorkerController(IDataClassificationVersionValidator versionValidator)
        {
            return new ServiceWorkerController(versionValidator, _logWriter);
        }

        public IMemoryManagement CreateMemoryManagement(DataDiscoveryConfiguration configuration)
        {
            return new MemoryManagement(configuration, _logWriter);
        }

        /// <summary>
        /// The state-in-time status of one data source type, read from its node in the store
        /// (077's SitSessionDataReader) and cached through the given reader and writer.
        /// </summary>
        public ISitStatusReader CreateSitStatusReader(Guid supportedDataSourceType,
            IDataClassificationSettingsReader<SitSessionStatusConfiguration> sitStatusReader,
            IDataClassificationSettingsWriter<SitSessionStatusConfiguration> sitStatusWriter)
        {
            return new SitStatusReader(new SitSessionDataReader(supportedDataSourceType), sitStatusReader, sitStatusWriter, _logWriter);
        }
    }
}
