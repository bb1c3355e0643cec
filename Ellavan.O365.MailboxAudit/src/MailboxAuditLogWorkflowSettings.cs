/*
 * Holds mailbox audit workflow options as settable properties; each flag defaults to false except
 * CollectMailboxAuditLog, which starts true, and PowershellConnectionsCount defaults to 2.
 */
namespace Ellavan.O365.MailboxAudit
{
    public class MailboxAuditLogWorkflowSettings
    {
        public MailboxAuditLogWorkflowSettings() {}
        public bool SaveMailboxes { get; set; }
        public bool SaveGroupMailboxes { get; set; }
        public bool EnumerateMailEnabledSecurityGroups { get; set; }
        public bool EnumerateDistributionGroups { get; set; }
        public bool EnumerateDynamicDistributionGroups { get; set; }
        public int PowershellConnectionsCount { get; set; } = 2;
        public bool CollectMailboxAuditLog { get; set; } = true;
    }
}
