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
        Except = 4,

        // Added for 114: the mailbox audit log repository that the PowerShell collection fills
        // (MailboxAuditRealtimeWorkflowManager), an alias; and the kind of the excluded mailbox
        // operations its management API provider applies (MaapiExchangeMailboxAuditDataProvider),
        // the kind NombaOnlineSettingsFactory gives its default exclusions: an alias.
        ExchangeAuditLogs = PowerShell,
        NombaDatastore = Except,

        // Added for 113 (the Exchange Online collector's modes): the unified audit log is read
        // through the management activity API, an alias; the other modes stand nowhere above:
        // new values.
        UnifiedAuditLog = ManagementActivityApi,
        PowerShellWithMaapi = 5,
        UnifiedAuditLogOnly = 6,
        UnifiedAuditLogAndAdminAuditLog = 7,
        Max = 8,
        None = 9
    }
}
