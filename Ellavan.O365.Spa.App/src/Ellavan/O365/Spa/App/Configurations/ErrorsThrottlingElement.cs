using System.Configuration;

namespace Ellavan.O365.Spa.App.Configurations
{
    /// <summary>
    /// The errorsThrottling element of the host's configuration section (it was missing from the
    /// tree); its members are the two its callers read, both in milliseconds: the lifetime of the
    /// local event log entries (HostLauncher) and the throttling period (ServiceHost).
    /// </summary>
    public sealed class ErrorsThrottlingElement : ConfigurationElement
    {
        [ConfigurationProperty("localEventLogLifetimeMs", IsRequired = false, DefaultValue = 0)]
        public int LocalEventLogLifetimeMs
        {
            get { return (int)this["localEventLogLifetimeMs"]; }
            set { this["localEventLogLifetimeMs"] = value; }
        }

        [ConfigurationProperty("period", IsRequired = false, DefaultValue = 0)]
        public int Period
        {
            get { return (int)this["period"]; }
            set { this["period"] = value; }
        }
    }
}
