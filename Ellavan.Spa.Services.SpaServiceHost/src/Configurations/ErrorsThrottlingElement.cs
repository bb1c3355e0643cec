/*
 * Configuration element holding one optional integer attribute, throttlingInterval, which reads as
 * 0 when it is not given.
 */
using System.Configuration;

namespace Ellavan.Spa.Services.SpaServiceHost.Configurations
{
    internal class ErrorsThrottlingElement : ConfigurationElement
    {
        /// <summary>The configuration system creates the element through this one (it was lost).</summary>
        public ErrorsThrottlingElement()
        {
        }

        /// <summary>
        /// Sets the attribute in code through the property setter, the same storage the
        /// configuration system reads.
        /// </summary>
        public ErrorsThrottlingElement(int throttlingInterval)
        {
            this.ThrottlingInterval = throttlingInterval;
        }

        /// <summary>
        /// No validator is attached, so any int, including negative values, is accepted as read.
        /// </summary>
        [ConfigurationProperty("throttlingInterval", IsRequired = false, DefaultValue = 0)]
        public int ThrottlingInterval
        {
            get { return (int)this["throttlingInterval"]; }
            set { this["throttlingInterval"] = value; }
        }
    }
}
