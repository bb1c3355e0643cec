/*
 * Groups the settings an Azure AD scope is configured with: common, per-scope, audit-system and
 * collected-action settings.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.O365.AzureAd.ConfigurationDataModel;


namespace Ellavan.O365.AzureAd
{
    public class AzureAdSettings
    {
        public AzureAdSettings()
        {
            // Each part starts as an empty instance and the setters are private, so a reader never
            // finds a null section.
            CommonSettings = new CommonSettings();
            ScopeSettings = new ScopeCommonSettings();
            AuditSystemSettings = new AzureAdAuditSystemSettings();
            CollectedActionSettings = new AzureAdCollectedActionSettings();
        }

        public CommonSettings CommonSettings { get; private set; }

        public ScopeCommonSettings ScopeSettings { get; private set; }

        public AzureAdAuditSystemSettings AuditSystemSettings { get; private set; }

        public AzureAdCollectedActionSettings CollectedActionSettings { get; private set; }
    }
}
