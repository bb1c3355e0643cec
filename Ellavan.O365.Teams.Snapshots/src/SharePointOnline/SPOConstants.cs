/*
 * Folder and file names inside the SharePoint Online snapshot zip. The common folder holds the
 * team, principal and teamOwner files, and each team folder holds the other three.
 */
namespace Ellavan.O365.Teams.Snapshots.SharePointOnline
{
    internal static class SPOConstants
    {
        internal const string CommonFolder = "common";
        internal const string TeamsFile = "team";
        internal const string PrincipalsFile = "principal";
        internal const string OwnershipFile = "teamOwner";
        internal const string PermissionsFile = "effectivePermission";
        internal const string SharedByFile = "teamObjectSharedBy";
        internal const string DocumentsFile = "teamsObject";
    }
}
