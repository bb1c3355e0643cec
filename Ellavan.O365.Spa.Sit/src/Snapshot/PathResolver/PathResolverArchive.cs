/*
 * Resolves snapshot file locations as relative paths with no base folder. Shared data goes under
 * commonFolder, and each site collection's files go under a folder named by its numeric id. The
 * shared paths are computed once into a static CommonPath and returned on every call, while site
 * collection paths are built fresh per call. All joining goes through a private Combine that
 * always inserts the platform separator instead of using Path.Combine.
 */
using System.IO;

namespace Ellavan.O365.Spa.Sit.Snapshot.PathResolver
{
    internal partial class PathResolverArchive : IPathResolver
    {
        /// <summary>
        /// Built once at type initialization from CommonPath.Filename, so every call to
        /// GetCommonPath returns this same instance. Its sixteen arguments follow the CommonPath
        /// constructor's order.
        /// </summary>
        private static readonly CommonPath commonPathFilename = new CommonPath(
            Combine(commonFolder, CommonPath.Filename.Level),
            Combine(commonFolder, CommonPath.Filename.Tenant),
            Combine(commonFolder, CommonPath.Filename.Version),
            Combine(commonFolder, CommonPath.Filename.CommonMetric),
            Combine(commonFolder, CommonPath.Filename.Principal),
            Combine(commonFolder, CommonPath.Filename.SnapshotInfo),
            Combine(commonFolder, CommonPath.Filename.SiteCollection),
            Combine(commonFolder, CommonPath.Filename.UsedProcessors),
            Combine(commonFolder, CommonPath.Filename.TransitPrincipal),
            Combine(commonFolder, CommonPath.Filename.PrincipalMembership),
            Combine(commonFolder, CommonPath.Filename.PrincipalToSourceRelations),
            Combine(commonFolder, CommonPath.Filename.WindowsActiveDirectoryPrincipalSources),
            Combine(commonFolder, CommonPath.Filename.PrincipalCanShareUsers),
            Combine(commonFolder, CommonPath.Filename.PrincipalCanShareUsersAndAnonymous),
            Combine(commonFolder, CommonPath.Filename.SharingDomainAllowList),
            Combine(commonFolder, CommonPath.Filename.SharingDomainBlockList));

        public string GetCommonFolder()
        {
            return commonFolder;
        }

        public CommonPath GetCommonPath()
        {
            return GetCommonPathFilename();
        }

        /// <summary>
        /// The folder name is only the id's decimal text with no base folder; for example, id 42
        /// gives "42".
        /// </summary>
        public string GetSiteCollectionFolder(int siteCollectionId)
        {
            return siteCollectionId.ToString();
        }

        /// <summary>
        /// Builds a new SiteCollectionPath on each call. With id 42, SpoGroup becomes "42", then
        /// Path.DirectorySeparatorChar, then "spoGroup.db".
        /// </summary>
        public SiteCollectionPath GetSiteCollectionPath(int siteCollectionId)
        {
            string folderName = GetSiteCollectionFolder(siteCollectionId);

            return new SiteCollectionPath(
                Combine(folderName, SiteCollectionPath.Filename.SpoGroup),
                Combine(folderName, SiteCollectionPath.Filename.SpoObject),
                Combine(folderName, SiteCollectionPath.Filename.Administrators),
                Combine(folderName, SiteCollectionPath.Filename.Metrics),
                Combine(folderName, SiteCollectionPath.Filename.SharingLink),
                Combine(folderName, SiteCollectionPath.Filename.SharingLinkMembership),
                Combine(folderName, SiteCollectionPath.Filename.SpoGroupMembership),
                Combine(folderName, SiteCollectionPath.Filename.SpoGroupPermission),
                Combine(folderName, SiteCollectionPath.Filename.PrincipalPermission),
                Combine(folderName, SiteCollectionPath.Filename.ObjectsSubtreeInfo),
                Combine(folderName, SiteCollectionPath.Filename.EffectivePricncipalPermission),
                Combine(folderName, SiteCollectionPath.Filename.SharingDomainAllowList),
                Combine(folderName, SiteCollectionPath.Filename.SharingDomainBlockList));
        }

        private static CommonPath GetCommonPathFilename()
        {
            return commonPathFilename;
        }

        /// <summary>
        /// Plain concatenation always inserts one separator. Path.Combine, by contrast, skips it
        /// when folderName already ends in a separator and returns filename alone when filename is
        /// rooted. An empty folderName here yields a path that starts with the separator.
        /// </summary>
        private static string Combine(string folderName, string filename)
        {
            return folderName + Path.DirectorySeparatorChar + filename;
        }
    }
}
