/*
 * Reads the data discovery configuration from the product's program data folder through the
 * injected settings reader.
 */
using Ellavan.DataClassification.Common;
using Ellavan.DataClassification.Configuration;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    public class DataDiscoveryConfigurationReader : IDataDiscoveryConfigurationReader
    {
        private readonly IDataClassificationSettingsReader<DataDiscoveryConfiguration> configurationReader;

        public DataDiscoveryConfigurationReader(IDataClassificationSettingsReader<DataDiscoveryConfiguration> configurationReader)
        {
            this.configurationReader = configurationReader;
        }

        public DataDiscoveryConfiguration ReadConfiguration()
        {
            // Nothing is cached, so each call reads the settings again; this is what lets the
            // settings observer compare against the latest stored plans.
            return this.configurationReader.Read(ProductDataPathAccessor.ProductProgramDataPath);
        }
    }
}
