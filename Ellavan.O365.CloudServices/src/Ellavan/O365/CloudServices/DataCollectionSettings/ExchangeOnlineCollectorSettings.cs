namespace Ellavan.O365.CloudServices.DataCollectionSettings
{
    /// <summary>
    /// Missing from the tree; written from its callers (102's workflow managers, 111, 114): the
    /// Exchange Online collector's settings for one tenant, of which only the audit log
    /// collection type is read.
    /// </summary>
    public class ExchangeOnlineCollectorSettings
    {
        public AuditLogDataCollectionType AuditLogDataCollectionType { get; set; }

        // Added for 111 (MaapiExchangeWorkflowManager): the management API collection's settings
        // and the retention of its stores, in days. Defaults as 102's Azure AD collector has them.
        public ExchangeOnlineManagementApiSettings ManagementApiSettings { get; set; } = new ExchangeOnlineManagementApiSettings();

        public int RetentionPeriodDays { get; set; } = 30;

        // Added for 113 (ReportingWorkflowExecutor, StateInTimeWorkflowExecutor): whether the long
        // mailbox enumeration and permission scans run in their own process (112), and the
        // PowerShell connections they open (the most in the Max mode, else the least).
        public bool UseStandaloneProcessForLongRunningTasks { get; set; }

        public int MinPowerShellConnections { get; set; } = 1;

        public int MaxPowerShellConnections { get; set; } = 3;
    }

    /// <summary>The management API event collector's settings (111's EventCollector arguments).</summary>
    public class ExchangeOnlineManagementApiSettings
    {
        public int ServicePointManagerConnectionLimit { get; set; } = 10;

        public bool UseMaapiPublisherIdentifier { get; set; }
    }
}
