/*
 * Combines new common and scope settings with one Exchange Online audit system settings object,
 * created in the constructor and exposed read-only.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.O365.AzureAd.ConfigurationDataModel;

namespace Ellavan.O365.MailboxAudit
{
    public class NombaOnlineSettings : BaseSettings
    {
       
        private readonly NombaOnlineAuditSystemSettings _auditSystemSettings;

        public NombaOnlineSettings() : base(new CommonSettings(), new ScopeCommonSettings())
        {
           
            _auditSystemSettings = new NombaOnlineAuditSystemSettings();
        }

        /// <summary>
        /// Returns the same instance on every call, so changes made through it persist on this
        /// settings object.
        /// </summary>
        public NombaOnlineAuditSystemSettings AuditSystemSettings => _auditSystemSettings;
    }
}
