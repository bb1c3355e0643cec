/*
 * Configuration element with two optional integer attributes, attempts and attemptInterval, for
 * task service pinging. Each reads as 0 when it is missing.
 */
using System.Configuration;

namespace Ellavan.Spa.Services.SpaServiceHost.Configurations
{
    public class TaskServicePingElement : ConfigurationElement
    {
        [ConfigurationProperty("attempts", IsRequired = false, DefaultValue = 0)]
        public int Attempts
        {
            get { return (int)this["attempts"]; }
            set { this["attempts"] = value; }
        }

        /// <summary>
        /// No validator is declared, so negative or zero values are passed through to whoever
        /// consumes this element.
        /// </summary>
        [ConfigurationProperty("attemptInterval", IsRequired = false, DefaultValue = 0)]
        public int AttemptInterval
        {
            get { return (int)this["attemptInterval"]; }
            set { this["attemptInterval"] = value; }
        }
    }
}
