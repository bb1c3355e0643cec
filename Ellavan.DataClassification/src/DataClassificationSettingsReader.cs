/*
 * Builds one DataDiscoveryConfiguration from two sources. Core settings come from a folder through
 * the injected core reader. User settings come from the configuration server through a
 * DdcUserConfigurationProvider, which the constructor creates from the data source type, the
 * supported item types and the log writer. TryRead and Read both end in CreateConfiguration, which
 * copies two connection timeouts from the core matching settings onto the user connections and
 * then wraps both parts. Exists and ReadTemplate throw NotSupportedException.
 */
using System;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification
{
    public class DataClassificationSettingsReader : IDataClassificationSettingsReader<DataDiscoveryConfiguration>
    {
        private readonly IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration>
            _configurationCoreSettingsReader;

        private readonly IDdcConfigurationProvider<DataDiscoveryUserConfiguration> _ConfigurationProvider;

        public DataClassificationSettingsReader(
            IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> configurationCoreSettingsReader,
            Guid supportedDataSourceType, IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes,
            Ellavan.CommonAPI.Interfaces.ILogWriter logWriter)
        {
            _configurationCoreSettingsReader = configurationCoreSettingsReader;
            // The provider is created here, not passed in, so this reader's user settings always
            // come from a DdcUserConfigurationProvider built from these three arguments.
            _ConfigurationProvider =
                new DdcUserConfigurationProvider(supportedDataSourceType, supportedMonitoringPlanItemTypes, logWriter);
        }

        /// <summary>
        /// Returns false with no configuration when the core settings cannot be read from the
        /// folder; otherwise only the user part may fall back to empty defaults, and the return
        /// value reports whether that user read succeeded.
        /// </summary>
        public bool TryRead(out DataDiscoveryConfiguration configuration, string folderPath)
        {
            if (!_configurationCoreSettingsReader.TryRead(out var coreConfiguration, folderPath))
            {
                configuration = null;
                return false;
            }
            DataDiscoveryUserConfiguration user = null;
            // A false result still leaves user set to the provider's fallback object, so the
            // configuration is built anyway and only the return value reports the failure.
            var result = _ConfigurationProvider.TryRead(out user);
            configuration = CreateConfiguration(user, coreConfiguration);
            return result;
        }


        public DataDiscoveryConfiguration Read(string folderPath)
        {
            // Unlike TryRead, the user part is read before the core part and no success flag comes
            // back.
            var userConfiguration = _ConfigurationProvider.Read();
            var coreConfiguration = _configurationCoreSettingsReader.Read(folderPath);
            return CreateConfiguration(userConfiguration, coreConfiguration);
        }


        public bool Exists(string folderPath)
        {
            throw new NotSupportedException();
        }

        public DataDiscoveryConfiguration ReadTemplate()
        {
            throw new NotSupportedException();
        }

        private DataDiscoveryConfiguration CreateConfiguration(DataDiscoveryUserConfiguration userConfiguration,
            DataDiscoveryCoreConfiguration coreConfiguration)
        {
            // Mutates the user object in place, so any timeout the configuration server gave is
            // replaced by the core value.
            userConfiguration.DataClassificationSettings.Connection.ConnectTimeout =
                coreConfiguration.MatchingSettings.DataClassificationConnectionTimeout;
            userConfiguration.EllavanAuditorSettings.Connection.ConnectTimeout =
                coreConfiguration.MatchingSettings.EllavanAuditorConnectionTimeout;
            return new DataDiscoveryConfiguration
            {
                UserConfiguration = userConfiguration, CoreConfiguration = coreConfiguration
            };
        }
    }
}
