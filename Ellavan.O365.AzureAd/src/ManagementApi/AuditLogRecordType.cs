using System.Linq;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    /// <summary>
    /// The numeric values are the record type codes of the Management Activity API. They are not
    /// sequential, so do not renumber them. Unknown is 0.
    /// </summary>
    public enum AuditLogRecordType
    {
        /// <summary>
        /// Events captured by mailbox audit logging for mailboxes
        /// </summary>
        ExchangeAdmin = 1,

        /// <summary>
        /// Events captured by mailbox auditing
        /// </summary>
        ExchangeItem = 2,

        /// <summary>
        /// Events with multiple changes done together captured by mailbox auditing
        /// </summary>
        ExchangeItemGroup = 3,

        /// <summary>
        /// Event from SharePoint admin center
        /// </summary>
        SharePoint = 4,

        /// <summary>
        /// Events captured by mailbox auditing on actions performed by delegate users
        /// </summary>
        SharePointFileOperation = 6,

        /// <summary>
        /// Azure AD directory audit records.
        /// </summary>
        AzureActiveDirectory = 8,

        /// <summary>
        /// Azure AD account logon records.
        /// </summary>
        AzureActiveDirectoryAccountLogon = 9,

        /// <summary>
        /// Events from the Security & Compliance Center
        /// </summary>
        DataCenterSecurityCmdlet = 10,

        /// <summary>
        /// Events for data loss protection (DLP) for SharePoint
        /// </summary>
        ComplianceDlpSharePoint = 11,

        Sway = 12,

        /// <summary>
        /// Events for sharing invitations and direct sharing operations for SharePoint
        /// </summary>
        SharePointSharingOperation = 14,

        /// <summary>
        /// Azure AD STS logon records.
        /// </summary>
        AzureActiveDirectoryStsLogon = 15,

        MicrosoftTeams = 25,

        /// <summary>
        /// Not documented
        /// </summary>
        Unknown = 0
    }
}
