/*
 * Settings for an Exchange Online scope. The base class gets fresh common and scope-common
 * settings, and this class adds its own audit system settings, created once per instance and
 * exposed read-only.
 */
namespace Ellavan.O365.ExchangeOnline
{
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
    using Ellavan.O365.AzureAd.ConfigurationDataModel;

    public class ExchangeOnlineSettings : BaseSettings
    {
        private readonly ExchangeOnlineAuditSystemSettings exchangeOnlineAuditSystemSettings;

        public ExchangeOnlineSettings()
            : base(new CommonSettings(),  new ScopeCommonSettings())
        {
            this.exchangeOnlineAuditSystemSettings = new ExchangeOnlineAuditSystemSettings();
        }

        public ExchangeOnlineAuditSystemSettings AuditSystemSettings
        {
            get
            {
                return this.exchangeOnlineAuditSystemSettings;
            }
        }
    }
}
