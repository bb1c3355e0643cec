/*
 * Maps a snapshot identifier onto folders and file paths for an uncompressed layout: common data
 * sits in a "Common" subfolder, and each site collection sits in a subfolder named by its numeric
 * id, with file names taken from the default name sets.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Sit.Snapshot.Entity;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using System;
using System.IO;

namespace Ellavan.Spa.Sit.Snapshot.PathResolver
{
    class UncompressedPathResolver : IPathResolver
    {
        private readonly string snapshotFolder;

        /// <summary>
        /// The identifier is used directly as the root folder path; only null is rejected.
        /// </summary>
        public UncompressedPathResolver(string snapshotId)
        {
            if (snapshotId == null )
            {
                throw new ArgumentNullException("snapshotId");
            }
            snapshotFolder = snapshotId;
        }

        public string GetCommonFolder()
        {
            return Path.Combine(snapshotFolder, "Common");
        }

        public CommonPath GetCommonPath()
        {
            return CommonPath.Combine(GetCommonFolder(), CommonPath.Filename);
        }

        public string GetSiteCollectionFolder(int siteCollectionId)
        {
            // Root "snap" with id 42 gives "snap" joined with "42".
            return Path.Combine(snapshotFolder, siteCollectionId.ToString());
        }

        public SiteCollectionPath GetSiteCollectionPath(int siteCollectionId)
        {
            return SiteCollectionPath.Combine(GetSiteCollectionFolder(siteCollectionId), SiteCollectionPath.Filename);
        }
    }
}
