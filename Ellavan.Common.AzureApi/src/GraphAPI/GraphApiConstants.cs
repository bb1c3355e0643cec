/*
 * Holds the application ids and permission claim names the Graph code refers to, grouped by
 * resource: the management API, Azure AD, Microsoft Graph and Exchange Online.
 */
namespace Ellavan.Common.AzureApi.GraphApi
{
    public class GraphApiConstants
    {
        /* Azure AD */
        public const string ManagementAPIid = "c5393580-f805-4401-95e8-94b7a6ef2fc2";
        public const string ManagementAPIClaimId_ActivityFeed = "ActivityFeed.Read";
        public const string ManagementAPIClaimId_ActivityReports = "ActivityReports.Read";
        public const string ManagementAPIClaimId_ServiceHealth = "ServiceHealth.Read";
        public const string ManagementAPIClaimId_ThreatIntelligence = "ThreatIntelligence.Read";

        public const string AzureADid = "00000002-0000-0000-c000-000000000000";
        /// <summary>
        /// The same claim name appears again as MsGraphDirectoryReadAll; a claim is only meaningful
        /// together with the resource id it is requested under.
        /// </summary>
        public const string AzureADid_ReadAll = "Directory.Read.All";
        public const string AzureADid_ReadMail = "Mail.Read";

        public const string MicrosoftGraphId = "00000003-0000-0000-c000-000000000000";
        public const string MsGraphAuditLogReadAll = "AuditLog.Read.All";
        public const string MsGraphDirectoryReadAll = "Directory.Read.All";
        public const string MsGraphTeamMemberReadAll = "TeamMember.Read.All";
        public const string MsGraphMailBasicRead = "Mail.ReadBasic.All";

        public const string ExchangeOnlineId = "00000002-0000-0ff1-ce00-000000000000";
        public const string ExchangeManageAsApp = "Exchange.ManageAsApp";

        /// <summary>
        /// Sits outside the grouped blocks, with no resource id of its own beside it.
        /// </summary>
        public const string AzureAdGraphApplicationReadWriteAll = "Application.ReadWrite.All";

        /// <summary>
        /// An object type name, not an application id or a claim.
        /// </summary>
        public const string DirectoryRolObjectType = "Microsoft.DirectoryServices.DirectoryRole";
    }
}
