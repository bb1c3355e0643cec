/*
 * Checks cached and configured versions against the versions required by the configuration's DDC
 * meta information, and refreshes the cache. The cached DataClassificationVersion and the
 * DataDiscoveryCoreConfiguration are each read through a settings reader at the product program
 * data path. A check that needs a missing record returns false instead of reading it.
 * UpdateVersionCache writes the required versions as the cache record that the database scheme and
 * product checks read.
 */
using System;
using Ellavan.DataClassification.Common;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification
{
    public class DataClassificationVersionValidator : IDataClassificationVersionValidator
    {
        /// <summary>
        /// Read on every access by the two required-version properties, so those versions follow
        /// any change made to this configuration object after construction.
        /// </summary>
        private readonly DataDiscoveryConfiguration _configuration;
        private IDataClassificationSettingsReader<DataClassificationVersion> _cacheVersionReader;
        private IDataClassificationSettingsWriter<DataClassificationVersion> _cacheVersionWriter;
        private IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> _ddcCoreVersionReader;

        public DataClassificationVersionValidator(
            DataDiscoveryConfiguration configuration,
            IDataClassificationSettingsReader<DataClassificationVersion> cacheVersionReader,
            IDataClassificationSettingsWriter<DataClassificationVersion> cacheVersionWriter,
            IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> ddcCoreVersionReader)
        {
            _configuration = configuration;

            CacheVersionReader = cacheVersionReader;
            CacheVersionWriter = cacheVersionWriter;
            DdcCoreVersionReader = ddcCoreVersionReader;
        }

        private DataDiscoveryConfiguration Configuration
        {
            get { return _configuration; }
        }

        private IDataClassificationSettingsReader<DataClassificationVersion> CacheVersionReader
        {
            get { return _cacheVersionReader; }
            set { _cacheVersionReader = value; }
        }

        private IDataClassificationSettingsWriter<DataClassificationVersion> CacheVersionWriter
        {
            get { return _cacheVersionWriter; }
            set { _cacheVersionWriter = value; }
        }

        private IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> DdcCoreVersionReader
        {
            get { return _ddcCoreVersionReader; }
            set { _ddcCoreVersionReader = value; }
        }

        private Version DatabaseVersionDefinedByDdc
        {
            get { return Configuration.UserConfiguration.DdcMetaInformationSettings.DatabaseVersion; }
        }

        private Version ProductVersionDefinedByDdc
        {
            get { return Configuration.UserConfiguration.DdcMetaInformationSettings.ProductVersion; }
        }

        /// <summary>
        /// Returns false when no cache record exists; otherwise true when the cached database
        /// version is equal to or newer than the required one under System.Version ordering.
        /// Example: cached 5.2 against required 5.1 passes, 5.0 fails.
        /// </summary>
        public bool ValidateDatabaseScheme()
        {
            var path = ProductDataPathAccessor.ProductProgramDataPath;
            if (!CacheVersionReader.Exists(path))
            {
                return false;
            }

            var cachedDataClassificationVersion = CacheVersionReader.Read(path);
            return cachedDataClassificationVersion.DatabaseVersion >= DatabaseVersionDefinedByDdc;
        }

        /// <summary>
        /// Treats the integer as a major version with minor 0, so 7 becomes 7.0; against a required
        /// 7.0 it passes, against 7.1 it fails because 7.0 is less than 7.1.
        /// </summary>
        public bool ValidateDatabaseVersion(int databaseVersion)
        {
            return new Version(databaseVersion, 0) >= DatabaseVersionDefinedByDdc;
        }

        /// <summary>
        /// Stores the required database and product versions as the cache record that
        /// ValidateDatabaseScheme and ValidateProductVersion read.
        /// </summary>
        public void UpdateVersionCache()
        {
            var version = new DataClassificationVersion
            {
                DatabaseVersion = DatabaseVersionDefinedByDdc,
                ProductVersion = ProductVersionDefinedByDdc
            };

            CacheVersionWriter.Write(ProductDataPathAccessor.ProductProgramDataPath, version);
        }

        public bool ValidateProductVersion()
        {
            var path = ProductDataPathAccessor.ProductProgramDataPath;
            if (!CacheVersionReader.Exists(path))
            {
                return false;
            }

            var configurationProductVersion = CacheVersionReader.Read(path).ProductVersion;
            // Only major and minor are compared; build and revision are dropped from both sides,
            // so cached 3.4.9 passes against required 3.4.10 although the full versions would
            // fail.
            return new Version(configurationProductVersion.Major, configurationProductVersion.Minor) >= new Version(ProductVersionDefinedByDdc.Major, ProductVersionDefinedByDdc.Minor);
        }

        public bool ValidateConfigurationVersion()
        {
            DataDiscoveryCoreConfiguration coreConfig;
            if (!ReadDdcCoreConfiguration(out coreConfig))
            {
                return false;
            }

            if (!DataDiscoveryCoreConfiguration.HasFileVersion(coreConfig))
            {
                return false;
            }
            // The required file version is read through the same core configuration reader, and
            // the record's FileVersion must be equal to or above it.
            var fileVersion = new DataDiscoveryCoreConfigurationVersion().ReadFileVersion(DdcCoreVersionReader);

            return coreConfig.FileVersion >= fileVersion;
        }

        /// <summary>
        /// A missing core configuration record counts as disabled.
        /// </summary>
        public bool ValidateIsServiceEnable()
        {
            DataDiscoveryCoreConfiguration coreConfig;
            if (!ReadDdcCoreConfiguration(out coreConfig))
            {
                return false;
            }

            return coreConfig.Enabled;
        }

        /// <summary>
        /// Shared by the two configuration checks; sets result to null and returns false when
        /// nothing exists at the path, so callers must test the return value before using result.
        /// </summary>
        private bool ReadDdcCoreConfiguration(out DataDiscoveryCoreConfiguration result)
        {
            var path = ProductDataPathAccessor.ProductProgramDataPath;
            if (!DdcCoreVersionReader.Exists(path))
            {
                result = null;
                return false;
            }
            var coreConfigRecord = DdcCoreVersionReader.Read(path);
            result = coreConfigRecord;
            return true;
        }
    }
}
