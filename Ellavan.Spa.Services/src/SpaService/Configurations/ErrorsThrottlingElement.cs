/*
 * Configuration element that carries a single optional integer throttlingInterval attribute, which
 * reads as 0 when the attribute is absent from the configuration.
 */
using Ellavan.Spa.Common;
using System.Configuration;

namespace Ellavan.Spa.Services.SpaService.Configurations
{
    internal class ErrorsThrottlingElement : ConfigurationElement
    {
        /// <summary>The configuration system creates the element through this one (it was lost).</summary>
        public ErrorsThrottlingElement()
        {
        }

        /// <summary>
        /// Builds an element in code with the interval already set, without going through a
        /// configuration file.
        /// </summary>
        public ErrorsThrottlingElement(int throttlingInterval)
        {
            ThrottlingInterval = throttlingInterval;
        }

        [ConfigurationProperty("throttlingInterval", IsRequired = false, DefaultValue = 0)]
        public int ThrottlingInterval {
            get { return (int)this[ConfigurationNames.ThrottlingIntervalPropertyName]; }
            set { this[ConfigurationNames.ThrottlingIntervalPropertyName] = value; }
        }
    }
}
