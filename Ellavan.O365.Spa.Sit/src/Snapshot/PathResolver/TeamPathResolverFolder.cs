/*
 * Resolves team snapshot files beneath one existing folder given at construction. Shared data goes
 * in its commonFolder subfolder and each team's files in a subfolder named by the team id, all
 * joined with Path.Combine.
 */
using System.IO;

using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.PathResolver
{
    internal partial class TeamPathResolverFolder : ITeamPathResolver
    {
        private readonly string existingFolder;

        public TeamPathResolverFolder(string existingFolder)
        {
            this.existingFolder = Throw.IfNullOrEmptyElseReturn(existingFolder, nameof(existingFolder));
        }

        public string GetCommonFolder()
        {
            return Path.Combine(existingFolder, commonFolder);
        }

        public TeamCommonPath GetCommonPath()
        {
            return TeamCommonPath.Combine(GetCommonFolder(), TeamCommonPath.Filename);
        }

        public string GetTeamFolder(int teamId)
        {
            return Path.Combine(existingFolder, teamId.ToString());
        }

        /// <summary>
        /// Returns a new TeamPath on each call; with folder "snap" and id 5, TeamsObject is
        /// "snap\5\teamsObject.db" on Windows.
        /// </summary>
        public TeamPath GetTeamPath(int teamId)
        {
            return TeamPath.Combine(GetTeamFolder(teamId), TeamPath.Filename);
        }
    }
}
