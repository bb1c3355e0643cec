/*
 * Decides which Azure AD events are kept. Non-logon events always pass, and logons are dropped
 * when managed API logons are disabled. Otherwise a logon passes only if its outcome is switched
 * on in the settings.
 */
using Ellavan.O365.AzureAd.ConfigurationDataModel;
using Ellavan.O365.AzureAd.ManagementApi.Converter;

namespace Ellavan.O365.AzureAd.ManagementApi.Converter
{
    public class MaapiAzureAdEventFilter : IAuditLogEventFilter<MaapiAzureAdEvent>
    {
        private AzureAdCollectedActionSettings settings;
        private bool _managedAPILogonsEnabled;

        public MaapiAzureAdEventFilter(AzureAdCollectedActionSettings settings, bool managedAPILogonsEnabled)
        {
            this.settings = settings;
            this._managedAPILogonsEnabled = managedAPILogonsEnabled;
        }
        public bool Filter(MaapiAzureAdEvent auditLogEvent)
        {
            if (auditLogEvent.EventType != MaapiAzureAdEventType.UserLogon)
                return true;
            if (!_managedAPILogonsEnabled)
                return false;
            // For example, a failed logon with FailedLogons off fails both checks and is rejected.
            if(auditLogEvent.Succeeded && settings.SuccessfulLogons || !auditLogEvent.Succeeded && settings.FailedLogons)
                return true;
            return false;
        }
    }
}
