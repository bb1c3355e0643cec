// Written from its callers (WcfClientConfiguration, DataClassificationService); the original helper
// was lost.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;

namespace Ellavan.SQLA.Common.Services.Common
{
    /// <summary>
    /// Reads the system.serviceModel section of a given configuration file rather than the
    /// application's own one.
    /// </summary>
    public class ConfigurationHelper
    {
        private readonly Configuration configuration;

        public ConfigurationHelper(Configuration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));
            this.configuration = configuration;
        }

        public ConfigurationHelper(string configPath)
            : this(OpenConfiguration(configPath))
        {
        }

        public static Configuration OpenConfiguration(string configPath)
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = configPath };
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        public ServiceModelSectionGroup GetServiceModelSection()
        {
            return ServiceModelSectionGroup.GetSectionGroup(configuration);
        }

        /// <summary>
        /// Client endpoints whose contract is the given type (by its contract configuration name or
        /// full name) and, when a name is given, whose name matches it.
        /// </summary>
        public IEnumerable<ChannelEndpointElement> GetClientChannelEndpoints(Type contractType, string endpointConfigurationName)
        {
            var serviceModel = GetServiceModelSection();
            if (serviceModel?.Client == null)
                return Enumerable.Empty<ChannelEndpointElement>();

            var contractNames = GetContractNames(contractType);
            return serviceModel.Client.Endpoints.Cast<ChannelEndpointElement>()
                .Where(e => contractNames.Contains(e.Contract))
                .Where(e => string.IsNullOrEmpty(endpointConfigurationName) || e.Name == endpointConfigurationName)
                .ToList();
        }

        public IEnumerable<ServiceElement> GetServiceElements(string configurationName)
        {
            var serviceModel = GetServiceModelSection();
            if (serviceModel?.Services == null)
                return Enumerable.Empty<ServiceElement>();

            return serviceModel.Services.Services.Cast<ServiceElement>()
                .Where(s => s.Name == configurationName)
                .ToList();
        }

        private static ICollection<string> GetContractNames(Type contractType)
        {
            var names = new List<string> { contractType.FullName };
            var contract = (ServiceContractAttribute)Attribute.GetCustomAttribute(contractType, typeof(ServiceContractAttribute));
            if (!string.IsNullOrEmpty(contract?.ConfigurationName))
                names.Add(contract.ConfigurationName);
            return names;
        }
    }
}
