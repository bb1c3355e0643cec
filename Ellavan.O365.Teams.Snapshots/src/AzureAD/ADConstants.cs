/*
 * Names of the three Azure AD CSV files, and the column and kind names read from them, kept as
 * internal constants so the rest of the assembly shares one spelling.
 */
namespace Ellavan.O365.Teams.Snapshots.AzureAD
{
    internal static class ADConstants
    {
        internal const string TeamsFile = "Teams.csv";
        internal const string UsersFile = "Users.csv";
        internal const string MembershipFile = "TeamsMembership.csv";

        internal const string ObjectId = "ObjectId";
        internal const string DisplayName = "DisplayName";
        internal const string UPN = "UserPrincipalName";
        internal const string IsHybrid = "IsHybrid";
        internal const string UserType = "UserType";
        internal const string Email = "Mail";
        internal const string OriginalId = "OriginalId";

        /// <summary>
        /// These columns come after the per-object columns and tie a team id to a user id together
        /// with a role.
        /// </summary>
        internal const string TeamId = "TeamId";
        internal const string UserId = "UserId";
        internal const string TeamRole = "TeamRole";

        internal const string Team = "Team";
        internal const string User = "User";
    }
}
