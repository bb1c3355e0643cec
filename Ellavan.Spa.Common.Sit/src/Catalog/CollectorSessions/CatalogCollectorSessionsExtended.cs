/*
 * Maps agent Guids to subfolders, yielding FolderContainerSessionsExtended objects in place of the
 * plain container type. Keys become folder names through Helper's Guid-string conversion and parse
 * back the same way. Every container built shares the lock policy passed to the constructor.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;

namespace Ellavan.Spa.Common.Sit.Catalog.CollectorSessions
{
  internal class CatalogCollectorSessionsExtended : FolderCatalog<Guid, IContainerSessionsExtended>, ICollectorSessionsExtended
  {
    private readonly IContextLockPolicy<string> contextLockPolicy;

    public CatalogCollectorSessionsExtended(string folderPath, IContextLockPolicy<string> contextLockPolicy)
        : base(folderPath)
    {
      this.contextLockPolicy = Throw.IfNullElseReturn(contextLockPolicy, nameof(contextLockPolicy));
    }

    /// <summary>
    /// Order matters here: each agent subfolder is deleted through its extended container first,
    /// then the base catalog deletes the remaining folder.
    /// </summary>
    internal override void Delete()
    {
      foreach (KeyValuePair<Guid, string> keyToFolderPair in GetKeyToFolderPairs())
      {
        GetFolderContainerSessionExtended(keyToFolderPair.Value).Delete();
      }

      base.Delete();
    }

    /// <summary>
    /// The base catalog calls this to build the value for a folder; it delegates to
    /// GetFolderContainerSessionExtended.
    /// </summary>
    protected override IContainerSessionsExtended CreateItem(string folderName)
    {
      return GetFolderContainerSessionExtended(folderName);
    }

    /// <summary>
    /// Key to folder name through Helper; TryConvertFolderNameToKey below reverses it.
    /// </summary>
    protected override string ConvertKeyToFolderName(Guid key)
    {
      return Helper.ConvertGuidToString(key);
    }

    /// <summary>
    /// Reports whether a folder name parses as a Guid, and gives the parsed value through key.
    /// </summary>
    protected override bool TryConvertFolderNameToKey(string folderName, out Guid key)
    {
      return Helper.TryConvertStringToGuid(folderName, out key);
    }

    /// <summary>
    /// Builds a fresh FolderContainerSessionsExtended on each call; nothing is cached, only
    /// contextLockPolicy is shared.
    /// </summary>
    protected FolderContainerSessionsExtended GetFolderContainerSessionExtended(string containerPath)
    {
      return new FolderContainerSessionsExtended(containerPath, contextLockPolicy);
    }
  }
}
