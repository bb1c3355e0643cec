namespace Ellavan.Common.MsGraphConnectionHelper
{
	/// <summary>
	/// Resource application ids paired with the permission names requested from each resource.
	/// </summary>
	public class MsGraphConstants
	{
		/// <summary>
		/// Permission names below apply to this resource id.
		/// </summary>
		public const string ManagementAPIid = "c5393580-f805-4401-95e8-94b7a6ef2fc2";
		public const string ManagementAPIClaimId_ActivityFeed = "ActivityFeed.Read";
		public const string ManagementAPIClaimId_ActivityReports = "ActivityReports.Read";
		public const string ManagementAPIClaimId_ServiceHealth = "ServiceHealth.Read";
		public const string ManagementAPIClaimId_ThreatIntelligence = "ThreatIntelligence.Read";

		public const string AzureADid = "00000002-0000-0000-c000-000000000000";
		/// <summary>
		/// Shares its text with MsGraphDirectoryReadAll; which resource it applies to depends on
		/// the id it is paired with.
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
		/// Despite the AzureAdGraph prefix, it carries the plain permission name and is tied to no
		/// resource id here.
		/// </summary>
		public const string AzureAdGraphApplicationReadWriteAll = "Application.ReadWrite.All";

		public const string DirectoryRolObjectType = "Microsoft.DirectoryServices.DirectoryRole";
	}
}
