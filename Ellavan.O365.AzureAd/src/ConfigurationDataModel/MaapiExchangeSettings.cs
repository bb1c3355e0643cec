/*
 * Extends BaseSettings with the audit system's common settings and the Exchange event origins to
 * collect. The audit system settings are fixed at construction, while the origin list can be
 * replaced as a whole.
 */
using System.Collections.ObjectModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.O365.AzureAd.ManagementApi.Converter;

namespace Ellavan.O365.AzureAd.ConfigurationDataModel
{
    public class MaapiExchangeSettings : BaseSettings
    {
        private readonly AuditSystemCommonSettings _auditSystemSettings;

        /// <summary>
        /// Each instance starts with its own list of three origins: ExchangeOnline, Nomba and
        /// Azure. Assigning CollectedTypes stores the caller's collection itself rather than
        /// copying it.
        /// </summary>
        private Collection<ExchangeEventOrigin> collectedTypes = new Collection<ExchangeEventOrigin>
                                                                     {
                                                                         ExchangeEventOrigin.ExchangeOnline,
                                                                         ExchangeEventOrigin.Nomba,
                                                                         ExchangeEventOrigin.Azure,
                                                                     };

        public MaapiExchangeSettings(CommonSettings commonSettings,
                                     ScopeCommonSettings scopeCommonSettings,
                                     AuditSystemCommonSettings auditSystemCommonSettings)
            : base(commonSettings, scopeCommonSettings)
        {
            _auditSystemSettings = auditSystemCommonSettings;
        }

        public AuditSystemCommonSettings AuditSystemSettings
        {
            get { return _auditSystemSettings; }
        }

        public Collection<ExchangeEventOrigin> CollectedTypes
        {
            get { return collectedTypes; }
            set { collectedTypes = value; }
        }
    }
}
