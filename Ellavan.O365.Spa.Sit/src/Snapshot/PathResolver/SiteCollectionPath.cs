/*
 * Holds the thirteen file paths that make up one site collection's part of a snapshot, either as
 * bare file names in the static Filename instance or as resolved paths. Combine prefixes every
 * name with one folder through Path.Combine and returns a new immutable instance; this is how
 * PathResolverFolder builds per-site-collection paths. PathResolverArchive instead reads the bare
 * names and joins them itself.
 */
using System.IO;

namespace Ellavan.O365.Spa.Sit.Snapshot.PathResolver
{
    /// <summary>
    /// sharingDomainAllowList.db and sharingDomainBlockList.db appear both here and in CommonPath,
    /// and the two are told apart only by the folder each set is combined with.
    /// </summary>
    internal class SiteCollectionPath
    {
        /// <summary>
        /// Readonly and set only by the constructor, so a shared instance such as Filename cannot
        /// be changed by any caller.
        /// </summary>
        private readonly string spoGroup;
        private readonly string spoObject;
        private readonly string administrators;
        private readonly string metrics;
        private readonly string sharingLink;
        private readonly string sharingLinkMembership;
        private readonly string spoGroupMembership;
        private readonly string spoGroupPermission;
        private readonly string principalPermission;
        private readonly string objectsSubtreeInfo;
        private readonly string effectivePricncipalPermission;
        private readonly string sharingDomainAllowList;
        private readonly string sharingDomainBlockList;

        /// <summary>
        /// All thirteen parameters are strings taken by position. The Filename table, Combine and
        /// PathResolverArchive.GetSiteCollectionPath pass them in this order, so a new file needs a
        /// parameter, a field, a property and an entry at the same position in each of those.
        /// </summary>
        public SiteCollectionPath(string spoGroup, string spoObject, string administrators, string metrics,
            string sharingLink, string sharingLinkMembership, string spoGroupMembership, string spoGroupPermission,
            string principalPermission, string objectsSubtreeInfo, string effectivePricncipalPermission, 
            string sharingDomainAllowList, string sharingDomainBlockList)
        {
            this.spoGroup = spoGroup;
            this.spoObject = spoObject;
            this.administrators = administrators;
            this.metrics = metrics;
            this.sharingLink = sharingLink;
            this.sharingLinkMembership = sharingLinkMembership;
            this.spoGroupMembership = spoGroupMembership;
            this.spoGroupPermission = spoGroupPermission;
            this.principalPermission = principalPermission;
            this.objectsSubtreeInfo = objectsSubtreeInfo;
            this.effectivePricncipalPermission = effectivePricncipalPermission;
            this.sharingDomainAllowList = sharingDomainAllowList;
            this.sharingDomainBlockList = sharingDomainBlockList;
        }

        /// <summary>
        /// Bare names with no folder, serving as the template that the resolvers join to a site
        /// collection folder.
        /// </summary>
        private static readonly SiteCollectionPath filename = new SiteCollectionPath(
            @"spoGroup.db",
            @"spoObject.db",
            @"administrators.db",
            @"metrics.db",
            @"sharingLink.db",
            @"sharingLinkMembership.db",
            @"spoGroupMembership.db",
            @"spoGroupPermission.db",
            @"principalPermission.db",
            @"objectsSubtreeInfo.db", 
            @"effectivePricncipalPermission.db",
            @"sharingDomainAllowList.db",
            @"sharingDomainBlockList.db");

        public string SpoGroup => spoGroup;

        public string SpoObject => spoObject;

        public string Administrators => administrators;

        public string Metrics => metrics;

        public string SharingLink => sharingLink;

        public string SharingLinkMembership => sharingLinkMembership;
        
        public string SpoGroupMembership => spoGroupMembership;

        public string SpoGroupPermission => spoGroupPermission;

        public string PrincipalPermission => principalPermission;

        public string ObjectsSubtreeInfo => objectsSubtreeInfo;

        public string EffectivePricncipalPermission => effectivePricncipalPermission;

        public string SharingDomainAllowList => sharingDomainAllowList;

        public string SharingDomainBlockList => sharingDomainBlockList;

        /// <summary>
        /// Maps each stored name through Path.Combine(existingFolder, name). With existingFolder
        /// "C:\snap\42" and Metrics "metrics.db", the result's Metrics is "C:\snap\42\metrics.db".
        /// A rooted stored path comes back unchanged from Path.Combine, and a null folder or name
        /// throws ArgumentNullException. The source instance is never modified.
        /// </summary>
        public static SiteCollectionPath Combine(string existingFolder, SiteCollectionPath siteCollectionPath)
        {
            return new SiteCollectionPath(
                Path.Combine(existingFolder, siteCollectionPath.SpoGroup),
                Path.Combine(existingFolder, siteCollectionPath.SpoObject),
                Path.Combine(existingFolder, siteCollectionPath.Administrators),
                Path.Combine(existingFolder, siteCollectionPath.Metrics),
                Path.Combine(existingFolder, siteCollectionPath.SharingLink),
                Path.Combine(existingFolder, siteCollectionPath.SharingLinkMembership),
                Path.Combine(existingFolder, siteCollectionPath.SpoGroupMembership),
                Path.Combine(existingFolder, siteCollectionPath.SpoGroupPermission),
                Path.Combine(existingFolder, siteCollectionPath.PrincipalPermission),
                Path.Combine(existingFolder, siteCollectionPath.ObjectsSubtreeInfo),
                Path.Combine(existingFolder, siteCollectionPath.EffectivePricncipalPermission),
                Path.Combine(existingFolder, siteCollectionPath.SharingDomainAllowList),
                Path.Combine(existingFolder, siteCollectionPath.SharingDomainBlockList));
        }

        public static SiteCollectionPath Filename => filename;
    }
}
