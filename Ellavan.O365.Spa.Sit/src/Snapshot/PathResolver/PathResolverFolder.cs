/*
 * Resolves snapshot file locations beneath one existing folder given at construction. Shared data
 * goes in its commonFolder subfolder and each site collection's files in a subfolder named by the
 * id, with all joining done through Path.Combine.
 */
using System.IO;

using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.PathResolver
{
    internal partial class PathResolverFolder : IPathResolver
    {
        private readonly string existingFolder;
        
        public PathResolverFolder(string existingFolder)
        {
            this.existingFolder = Throw.IfNullOrEmptyElseReturn(existingFolder, nameof(existingFolder));
        }

        public string GetCommonFolder()
        {
            return Path.Combine(existingFolder, commonFolder); 
        }

        public CommonPath GetCommonPath()
        {
            // A new CommonPath is built on every call, and nothing is cached between calls.
            return CommonPath.Combine(GetCommonFolder(), CommonPath.Filename);
        }

        public string GetSiteCollectionFolder(int siteCollectionId)
        {
            return Path.Combine(existingFolder, siteCollectionId.ToString());
        }

        public SiteCollectionPath GetSiteCollectionPath(int siteCollectionId)
        {
            return SiteCollectionPath.Combine(GetSiteCollectionFolder(siteCollectionId), SiteCollectionPath.Filename);
        }
    }
}
