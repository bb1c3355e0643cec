using System.Xml.Serialization;
using Ellavan.Common.Services;

namespace Ellavan.O365.CloudServices.DataCollectionSettings
{
    /// <summary>
    /// Selects how audit log data is collected.
    /// </summary>
    public enum AuditLogDataCollectionType
    {
        PowerShell,
        ManagementActivityApi,

        // Added: the kinds 102's workflow managers check the Exchange Online collector's settings
        // for (ManagementApiWorkflowManager, MsGraphApiWorkflowManager).
        ExchangeOnlineAuditLogApi,
        MonitoringPlansAndMicrosoftGraphApi,

        // Added for 111: its name for the Microsoft Graph collection (RealtimeWorkflowManager), an
        // alias; and the kind of an excluded mailbox operation rule (NombaOnlineSettingsFactory), a
        // new value.
        Graph = MonitoringPlansAndMicrosoftGraphApi,
        Except = 4
    }
}
