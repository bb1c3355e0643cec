// Added: missing from the tree; written from its caller (AzureAdSettings, filled by
// AuditSystemCommonSettingsUpdater) as the other audited systems have theirs (111, 099).
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.O365.AzureAd.ConfigurationDataModel
{
    /// <summary>
    /// The common settings of the Azure AD audited system.
    /// </summary>
    public class AzureAdAuditSystemSettings : AuditSystemCommonSettings
    {
        public AzureAdAuditSystemSettings() : base(ConfigurationServerHelpers.AzureAdConfigurationProvider.AzureAdAuditedSystemGuid)
        {
        }
    }
}
