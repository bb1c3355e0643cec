/*
 * Maps agent Guids to subfolders of a folder catalog, each subfolder holding a
 * FolderContainerSessions. Folder names and keys convert through Helper's Guid-string routines.
 * All containers it makes share the one context lock policy given at construction.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;

namespace Ellavan.Spa.Common.Sit.Catalog.CollectorSessions
{
  internal class CatalogCollectorSessions : FolderCatalog<Guid, IContainerSessions>, ICollectorSessions
  {
    private readonly IContextLockPolicy<string> contextLockPolicy;

    public CatalogCollectorSessions(string folderPath, IContextLockPolicy<string> contextLockPolicy)
        : base(folderPath)
    {
      this.contextLockPolicy = Throw.IfNullElseReturn(contextLockPolicy, nameof(contextLockPolicy));
    }

    /// <summary>
    /// Deletes the contents of each recognised agent subfolder through its container object first,
    /// then lets the base catalog delete its own folder.
    /// </summary>
    internal override void Delete()
    {
      foreach (KeyValuePair<Guid, string> keyToFolderPair in GetKeyToFolderPairs())
      {
        GetFolderContainerSessions(keyToFolderPair.Value).Delete();
      }

      base.Delete();
    }

    /// <summary>
    /// Called by the base catalog with a folder name. The container is built on that name with the
    /// shared lock policy.
    /// </summary>
    protected override IContainerSessions CreateItem(string folderName)
    {
      return GetFolderContainerSessions(folderName);
    }

    protected override string ConvertKeyToFolderName(Guid key)
    {
      return Helper.ConvertGuidToString(key);
    }

    /// <summary>
    /// Tells the base catalog whether a folder name parses as a Guid.
    /// </summary>
    protected override bool TryConvertFolderNameToKey(string folderName, out Guid key)
    {
      return Helper.TryConvertStringToGuid(folderName, out key);
    }

    /// <summary>
    /// Makes a new FolderContainerSessions on each call; instances are not reused, only the lock
    /// policy is shared.
    /// </summary>
    protected FolderContainerSessions GetFolderContainerSessions(string containerPath)
    {
      return new FolderContainerSessions(containerPath, contextLockPolicy);
    }
  }
}
