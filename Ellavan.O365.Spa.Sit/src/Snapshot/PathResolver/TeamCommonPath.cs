/*
 * Holds the six file paths of a team snapshot's shared data. The bare names sit in the static
 * Filename instance, and Combine returns a new instance with every name prefixed by one folder
 * through Path.Combine.
 */
using System.IO;

namespace Ellavan.O365.Spa.Sit.Snapshot.PathResolver
{
    internal class TeamCommonPath
    {
        private readonly string tenant;
        private readonly string version;
        private readonly string teamPrincipal;
        private readonly string snapshotInfo;
        private readonly string team;
        private readonly string teamOwner;

        /// <summary>
        /// Parameters are positional strings. Filename, Combine and TeamPathResolverArchive pass
        /// them in this order, so a new file must be added at the same position in all of them.
        /// </summary>
        public TeamCommonPath(
            string tenant,
            string version,
            string teamPrincipal,
            string snapshotInfo,
            string team,
            string teamOwner)
        {
            this.tenant = tenant;
            this.version = version;
            this.teamPrincipal = teamPrincipal;
            this.snapshotInfo = snapshotInfo;
            this.team = team;
            this.teamOwner = teamOwner;
        }

        private static readonly TeamCommonPath filename = new TeamCommonPath(
            @"tenant.json",
            @"version.txt",
            @"teamPrincipal.db",
            @"snapshotInfo.json",
            @"team.db",
            @"teamOwner.db");

        public string Tenant => tenant;

        public string Version => version;

        public string TeamPrincipal => teamPrincipal;

        public string SnapshotInfo => snapshotInfo;

        public string Team => team;

        public string TeamOwner => teamOwner;

        /// <summary>
        /// With existingFolder "snap\common" and Team "team.db", the result's Team is
        /// "snap\common\team.db" on Windows. The passed instance is left unchanged.
        /// </summary>
        public static TeamCommonPath Combine(string existingFolder, TeamCommonPath commonPath)
        {
            return new TeamCommonPath(
                Path.Combine(existingFolder, commonPath.Tenant),
                Path.Combine(existingFolder, commonPath.Version),
                Path.Combine(existingFolder, commonPath.TeamPrincipal),
                Path.Combine(existingFolder, commonPath.SnapshotInfo),
                Path.Combine(existingFolder, commonPath.Team),
                Path.Combine(existingFolder, commonPath.TeamOwner));
        }

        public static TeamCommonPath Filename => filename;
    }
}
