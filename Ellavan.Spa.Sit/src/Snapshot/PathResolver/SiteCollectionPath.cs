/*
 * Holds the twelve file paths that make up one site collection's snapshot data. A shared default
 * instance carries bare file names, and Combine builds a new instance by joining a folder onto
 * each of those names, so callers get full paths for one site collection folder. Nine paths are
 * fixed at construction, while the metric, post-metric and empty-groups paths can be reassigned
 * afterward through their setters.
 */
using System.IO;

namespace Ellavan.Spa.Sit.Snapshot.PathResolver
{
    class SiteCollectionPath
    {
        /// <summary>
        /// Default relative names, one per path, in constructor argument order. Because this single
        /// instance is shared, assigning Metric, PostMetric or EmptyGroups on it changes the names
        /// that every later Combine call with Filename uses.
        /// </summary>
        private static readonly SiteCollectionPath defaultFilenames = new SiteCollectionPath("SPUser.dat", "SPGroup.dat", "SPObject.dat", "SiteCollectionAdministrator.dat", "SPGroupMembershipData.dat", "SPGroupPermission.dat", "PrincipalPermissions.dat", "METRIC_FILE", "POST_METRIC_FILE", "EMPTY_GROUPS_FILE", "ANONYMOUS_SHARED_SITES_FILE", "EVERYONE_SHARED_OBJECTS_FILE");
        private readonly string spUserFile;
        private readonly string spGroupFile;
        private readonly string spObjectFile;
        private readonly string administratorFile;
        private readonly string spGroupMembershipFile;
        private readonly string spGroupPermissionFile;
        private readonly string principalPermissionsFile;
        /// <summary>
        /// These three fields are not readonly, so Metric, PostMetric and EmptyGroups can point at
        /// other files after the instance is built.
        /// </summary>
        private string metricFile;
        private string postMetricFile;
        private string emptyGroupsFile;
        private readonly string anonymousSharedSitesFile;
        private readonly string everyoneSharedObjectsFile;

        public string SPUser => spUserFile;
        public string SPGroup => spGroupFile;
        public string SPObject => spObjectFile;
        public string Administrator => administratorFile;
        public string SPGroupMembership => spGroupMembershipFile;
        public string SPGroupPermission => spGroupPermissionFile;
        public string PrincipalPermissions => principalPermissionsFile;
        public string Metric { get => metricFile; set => metricFile = value; }
        public string PostMetric { get => postMetricFile; set => postMetricFile = value; }
        public string EmptyGroups { get => emptyGroupsFile; set => emptyGroupsFile = value; }
        public string AnonymousSharedSites => anonymousSharedSitesFile;
        public string EveryoneSharedObjects => everyoneSharedObjectsFile;
        /// <summary>
        /// Arguments map one to one onto the properties in the same order; nothing is validated, so
        /// a null argument is stored as given.
        /// </summary>
        public SiteCollectionPath(string spUser,
                                 string spGroup,
                                 string spObject,
                                 string administrator,
                                 string spGroupMembership,
                                 string spGroupPermission,
                                 string principalPermissions,
                                 string metric, string postMetric, string emptyGroups, string anonymousSharedSites, string everyoneSharedObjects)
        {
            spUserFile = spUser;
            spGroupFile = spGroup;
            spObjectFile = spObject;
            administratorFile = administrator;
            spGroupMembershipFile = spGroupMembership;
            spGroupPermissionFile = spGroupPermission;
            principalPermissionsFile = principalPermissions;
            Metric = metric;
            PostMetric = postMetric;
            EmptyGroups = emptyGroups;
            anonymousSharedSitesFile = anonymousSharedSites;
            everyoneSharedObjectsFile = everyoneSharedObjects;
        }

        /// <summary>
        /// Joins path with each of spath's twelve entries and returns a new instance, leaving spath
        /// unchanged. For example, path "snap/5" with the default names gives "snap/5" joined with
        /// "SPUser.dat" using the platform separator. If an entry is itself a rooted path,
        /// Path.Combine returns that entry alone, and a null path or entry makes Path.Combine throw
        /// ArgumentNullException.
        /// </summary>
        public static SiteCollectionPath Combine(string path, SiteCollectionPath spath)
        {
            return new SiteCollectionPath(Path.Combine(path, spath.SPUser),
                                          Path.Combine(path, spath.SPGroup),
                                          Path.Combine(path, spath.SPObject),
                                          Path.Combine(path, spath.Administrator),
                                          Path.Combine(path, spath.SPGroupMembership),
                                          Path.Combine(path, spath.SPGroupPermission),
                                          Path.Combine(path, spath.PrincipalPermissions),
                                          Path.Combine(path, spath.Metric),
                                          Path.Combine(path, spath.PostMetric),
                                          Path.Combine(path, spath.EmptyGroups),
                                          Path.Combine(path, spath.AnonymousSharedSites),
                                          Path.Combine(path, spath.EveryoneSharedObjects));
        }

        /// <summary>
        /// Returns the shared default instance itself, not a copy.
        /// </summary>
        public static SiteCollectionPath Filename => defaultFilenames;
    }
}
