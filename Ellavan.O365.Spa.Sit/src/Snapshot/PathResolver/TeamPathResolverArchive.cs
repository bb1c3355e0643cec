/*
 * Resolves team snapshot files as relative paths with no base folder. Shared data goes under
 * commonFolder and is computed once into a static TeamCommonPath. Per-team files go under a folder
 * named by the team id and are built fresh on each call.
 */
using System.IO;

namespace Ellavan.O365.Spa.Sit.Snapshot.PathResolver
{
    internal partial class TeamPathResolverArchive : ITeamPathResolver
    {
        private static readonly TeamCommonPath commonPathFilename = new TeamCommonPath(
            Combine(commonFolder, TeamCommonPath.Filename.Tenant),
            Combine(commonFolder, TeamCommonPath.Filename.Version),
            Combine(commonFolder, TeamCommonPath.Filename.TeamPrincipal),
            Combine(commonFolder, TeamCommonPath.Filename.SnapshotInfo),
            Combine(commonFolder, TeamCommonPath.Filename.Team),
            Combine(commonFolder, TeamCommonPath.Filename.TeamOwner));

        public string GetCommonFolder()
        {
            return commonFolder;
        }

        public TeamCommonPath GetCommonPath()
        {
            return GetCommonPathFilename();
        }

        /// <summary>
        /// Team 5 maps to folder "5", so GetTeamPath(5) gives TeamsObject as "5", then the
        /// separator, then "teamsObject.db".
        /// </summary>
        public string GetTeamFolder(int teamId)
        {
            return teamId.ToString();
        }

        public TeamPath GetTeamPath(int teamId)
        {
            string folderName = GetTeamFolder(teamId);

            return new TeamPath(
                Combine(folderName, TeamPath.Filename.TeamsObject),
                Combine(folderName, TeamPath.Filename.TeamObjectSharedBy),
                Combine(folderName, TeamPath.Filename.EffectivePrincipalPermission));
        }

        private static TeamCommonPath GetCommonPathFilename()
        {
            return commonPathFilename;
        }

        /// <summary>
        /// Always inserts exactly one Path.DirectorySeparatorChar between the parts. It has none of
        /// Path.Combine's special handling of rooted names or trailing separators.
        /// </summary>
        private static string Combine(string folderName, string filename)
        {
            return folderName + Path.DirectorySeparatorChar + filename;
        }
    }
}
