/*
 * Declares a configuration section with two optional child elements, for error throttling and for
 * task service pinging.
 */
using System.Configuration;

namespace Ellavan.Spa.Services.SpaServiceHost.Configurations
{
    internal class ConfigSectionHandler : ConfigurationSection
    {
        /// <summary>
        /// When the element is absent from the file, the configuration system still returns an
        /// element instance whose properties hold their declared defaults.
        /// </summary>
        [ConfigurationProperty("errorsThrottling", IsRequired = false)]
        public ErrorsThrottlingElement ErrorsThrottling
        {
            get { return (ErrorsThrottlingElement)this["errorsThrottling"]; }
            set { this["errorsThrottling"] = value; }
        }

        [ConfigurationProperty("taskServicePing", IsRequired = false)]
        public TaskServicePingElement TaskServicePing
        {
            get { return (TaskServicePingElement)this["taskServicePing"]; }
            set { this["taskServicePing"] = value; }
        }
    }
}
