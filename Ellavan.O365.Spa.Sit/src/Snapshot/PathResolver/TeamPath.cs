/*
 * Holds the three file paths kept for one team in a team snapshot, either as bare names in
 * Filename or as paths that Combine prefixes with a team folder through Path.Combine.
 */
using System.IO;

namespace Ellavan.O365.Spa.Sit.Snapshot.PathResolver
{
    internal class TeamPath
    {
        private readonly string teamsObject;
        private readonly string teamObjectSharedBy;
        private readonly string effectivePrincipalPermission;

        public TeamPath(string teamsObject, string teamObjectSharedBy, string effectivePrincipalPermission)
        {
            this.teamsObject = teamsObject;
            this.teamObjectSharedBy = teamObjectSharedBy;
            this.effectivePrincipalPermission = effectivePrincipalPermission;
        }

        /// <summary>
        /// The TeamObjectSharedBy slot holds firstInheritedDirectAssignmentShare.db, so the
        /// property name and the file name differ. Arguments follow the constructor order:
        /// teamsObject, teamObjectSharedBy, effectivePrincipalPermission.
        /// </summary>
        private static readonly TeamPath filename = new TeamPath
            (@"teamsObject.db", @"firstInheritedDirectAssignmentShare.db", @"effectivePrincipalPermission.db");

        public string TeamsObject => teamsObject;

        public string TeamObjectSharedBy => teamObjectSharedBy;

        public string EffectivePrincipalPermission => effectivePrincipalPermission;

        public static TeamPath Combine(string existingFolder, TeamPath teamPath)
        {
            return new TeamPath(
                Path.Combine(existingFolder, teamPath.TeamsObject),
                Path.Combine(existingFolder, teamPath.TeamObjectSharedBy),
                Path.Combine(existingFolder, teamPath.EffectivePrincipalPermission));
        }

        public static TeamPath Filename => filename;
    }
}
