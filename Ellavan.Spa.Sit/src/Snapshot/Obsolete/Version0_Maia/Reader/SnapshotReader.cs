/*
 * Resolves folders through an IPathResolver and creates either a common reader or a
 * per-site-collection reader, first checking that the resolved folder exists on disk.
 */
using System;
using System.IO;
using Ellavan.Spa.Sit.Snapshot.PathResolver;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader
{
  internal class SnapshotReader : ISnapshotReader
  {
    private readonly IPathResolver m_pathResolver;

    public SnapshotReader(IPathResolver pathResolver)
    {
      if (pathResolver == null)
        throw new ArgumentNullException(nameof(pathResolver));

      m_pathResolver = pathResolver;
    }

    public ICommonSnapshotReader GetCommonSnapshotReader()
    {
      string commonFolder = m_pathResolver.GetCommonFolder();

      // The existence check uses the folder from GetCommonFolder, while the reader receives
      // GetCommonPath. Any folder that Directory.Exists cannot see, including one the caller lacks
      // permission for, is reported as missing.
      if (!Directory.Exists(commonFolder))
        throw new InvalidOperationException("Path " + commonFolder + " does not exist");

      return new CommonSnapshotReader(m_pathResolver.GetCommonPath());
    }

    public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId)
    {
      // For example, a site collection id with no folder on disk throws InvalidOperationException
      // naming that folder instead of returning a reader.
      string siteCollectionFolder = m_pathResolver.GetSiteCollectionFolder(siteCollectionId);

      if (!Directory.Exists(siteCollectionFolder))
        throw new InvalidOperationException("Path " + siteCollectionFolder + " does not exist");

      return new SiteCollectionSnapshotReader(m_pathResolver.GetSiteCollectionPath(siteCollectionId));
    }

    public void Dispose()
    {
      
    }
  }
}
