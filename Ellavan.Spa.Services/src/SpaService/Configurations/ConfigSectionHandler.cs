/*
 * Typed configuration section that exposes one optional errorsThrottling child element, read and
 * written through the section's indexer under the ConfigurationNames key.
 */
using System.Configuration;

namespace Ellavan.Spa.Services.SpaService.Configurations
{
    internal class ConfigSectionHandler : ConfigurationSection
    {
        [ConfigurationProperty("errorsThrottling", IsRequired = false)]
        public ErrorsThrottlingElement ErrorsThrottling {
            get { return (ErrorsThrottlingElement)this[ConfigurationNames.ErrorsThrottlingSectionName]; }
            set { this[ConfigurationNames.ErrorsThrottlingSectionName] = value; }
        }
    }
}
