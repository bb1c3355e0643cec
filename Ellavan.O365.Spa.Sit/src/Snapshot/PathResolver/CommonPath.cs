/*
 * Holds one set of sixteen file paths for a snapshot's shared data, either as bare file names or
 * as full paths. The static Filename instance carries the bare names. Combine builds a new
 * instance by prefixing every name with one folder through Path.Combine, so callers turn Filename
 * into folder-specific paths without altering it. Instances are immutable: every field is readonly
 * and set once in the constructor, and Combine always returns a fresh object.
 */
using System.IO;

namespace Ellavan.O365.Spa.Sit.Snapshot.PathResolver
{
    /// <summary>
    /// An instance may be the bare file-name table or a resolved path set, and the type itself does
    /// not record which of the two it is.
    /// </summary>
    internal class CommonPath
    {
        /// <summary>
        /// Each field holds one path string, and whether it is relative or rooted depends only on
        /// what the constructor was given.
        /// </summary>
        private readonly string level;
        private readonly string tenant;
        private readonly string version;
        private readonly string commonMetric;
        private readonly string principal;
        private readonly string snapshotInfo;
        private readonly string siteCollection;
        private readonly string usedProcessors;
        private readonly string transitPrincipal;
        private readonly string principalMembership;
        private readonly string principalToSourceRelations;
        private readonly string windowsActiveDirectoryPrincipalSources;
        private readonly string principalCanShareUsers;
        private readonly string principalCanShareUsersAndAnonymous;
        private readonly string sharingDomainAllowList;
        private readonly string sharingDomainBlockList;

        /// <summary>
        /// All parameters are strings taken by position, so a swapped argument still compiles but
        /// maps a file to the wrong property. The Filename table, Combine and PathResolverArchive
        /// each pass them in exactly this order, so a new file needs a field, a parameter, a
        /// property and an entry at the same position in each of those.
        /// </summary>
        public CommonPath(
            string level, 
            string tenant, 
            string version,
            string commonMetric,
            string principal,
            string snapshotInfo,
            string siteCollection,
            string usedProcessors,
            string transitPrincipal,
            string principalMembership,
            string principalToSourceRelations,
            string windowsActiveDirectoryPrincipalSources,
            string principalCanShareUsers,
            string principalCanShareUsersAndAnonymous,
            string sharingDomainAllowList,
            string sharingDomainBlockList)
        {
            // No argument is checked here, so null or empty values are stored as given and only
            // show up when a property is later passed to Path.Combine.
            this.level = level;
            this.tenant = tenant;
            this.version = version;
            this.commonMetric = commonMetric;
            this.principal = principal;
            this.snapshotInfo = snapshotInfo;
            this.usedProcessors = usedProcessors;
            this.siteCollection = siteCollection;
            this.transitPrincipal = transitPrincipal;
            this.principalMembership = principalMembership;
            this.principalToSourceRelations = principalToSourceRelations;
            this.windowsActiveDirectoryPrincipalSources = windowsActiveDirectoryPrincipalSources;
            this.principalCanShareUsers = principalCanShareUsers;
            this.principalCanShareUsersAndAnonymous = principalCanShareUsersAndAnonymous;
            this.sharingDomainAllowList = sharingDomainAllowList;
            this.sharingDomainBlockList = sharingDomainBlockList;
        }

        /// <summary>
        /// Bare file names with no folder, shared by every caller as the template; the readonly
        /// fields keep any caller from changing them.
        /// </summary>
        private static readonly CommonPath filename = new CommonPath(
            @"level.db",
            @"tenant.json",
            @"version.txt",
            @"common.metrics.db",
            @"principal.db",
            @"snapshotInfo.json",
            @"siteCollection.db",
            @"usedProcessors.db",
            @"transitPrincipal.db",
            @"principalMembership.db", 
            @"principalToSourceRelations.db",
            @"windowsActiveDirectoryPrincipalSources.db",
            @"principalCanShareUsers.db",
            @"principalCanShareUsersAndAnonymous.db",
            @"sharingDomainAllowList.db",
            @"sharingDomainBlockList.db");

        public string Level => level;

        public string Tenant => tenant;

        public string Version => version;

        public string CommonMetric => commonMetric;

        public string Principal => principal;

        public string SnapshotInfo => snapshotInfo;

        public string SiteCollection => siteCollection;

        public string UsedProcessors => usedProcessors;

        public string TransitPrincipal => transitPrincipal;

        public string PrincipalMembership => principalMembership;

        public string PrincipalToSourceRelations => principalToSourceRelations;

        public string WindowsActiveDirectoryPrincipalSources => windowsActiveDirectoryPrincipalSources;

        public string PrincipalCanShareUsers => principalCanShareUsers;

        public string PrincipalCanShareUsersAndAnonymous => principalCanShareUsersAndAnonymous;

        public string SharingDomainAllowList => sharingDomainAllowList;

        public string SharingDomainBlockList => sharingDomainBlockList;

        /// <summary>
        /// Returns a new instance where every path is Path.Combine(existingFolder, name). For
        /// example, existingFolder "snap" with Level "level.db" gives "snap\level.db" on Windows.
        /// If a stored path is already rooted, Path.Combine returns it unchanged, but a relative
        /// one gets nested, so combining "snap\level.db" with "other" gives "other\snap\level.db".
        /// A null folder or name makes Path.Combine throw ArgumentNullException.
        /// </summary>
        public static CommonPath Combine(string existingFolder, CommonPath commonPath)
        {
            return new CommonPath(
                Path.Combine(existingFolder, commonPath.Level),
                Path.Combine(existingFolder, commonPath.Tenant),
                Path.Combine(existingFolder, commonPath.Version),
                Path.Combine(existingFolder, commonPath.CommonMetric),
                Path.Combine(existingFolder, commonPath.Principal),
                Path.Combine(existingFolder, commonPath.SnapshotInfo),
                Path.Combine(existingFolder, commonPath.SiteCollection),
                Path.Combine(existingFolder, commonPath.UsedProcessors),
                Path.Combine(existingFolder, commonPath.TransitPrincipal),
                Path.Combine(existingFolder, commonPath.PrincipalMembership),
                Path.Combine(existingFolder, commonPath.PrincipalToSourceRelations),
                Path.Combine(existingFolder, commonPath.WindowsActiveDirectoryPrincipalSources),
                Path.Combine(existingFolder, commonPath.PrincipalCanShareUsers),
                Path.Combine(existingFolder, commonPath.PrincipalCanShareUsersAndAnonymous),
                Path.Combine(existingFolder, commonPath.SharingDomainAllowList),
                Path.Combine(existingFolder, commonPath.SharingDomainBlockList));
        }

        /// <summary>
        /// This is the template instance: PathResolverFolder passes it to Combine, and
        /// PathResolverArchive reads its names one by one.
        /// </summary>
        public static CommonPath Filename => filename;
    }
}
