// Written from its callers (172 HostManagementService, 171 CustomServiceHost: a service host that
// takes its endpoints from a given configuration file instead of the process's own). Only the member
// they call.
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel.Configuration;

namespace Ellavan.Spa.Common.Wcf
{
    /// <summary>Reads the system.serviceModel section of the configuration file it is given.</summary>
    public class ConfigurationHelper
    {
        private readonly Configuration configuration;

        public ConfigurationHelper(string configFile)
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = configFile };
            configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        /// <summary>The service elements of that name; none when the file has no services.</summary>
        public List<ServiceElement> GetServiceElements(string configurationName)
        {
            var serviceModel = ServiceModelSectionGroup.GetSectionGroup(configuration);
            if (serviceModel?.Services == null)
                return new List<ServiceElement>();
            return serviceModel.Services.Services.Cast<ServiceElement>()
                .Where(s => s.Name == configurationName)
                .ToList();
        }
    }
}
