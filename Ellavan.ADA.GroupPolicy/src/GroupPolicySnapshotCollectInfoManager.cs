/*
 * Loads and saves a group policy snapshot collect-info container through a file-based settings
 * storage. The file is named by GpConstants.GPSnapshotCollectInfoFileName and lives inside the
 * snapshot folder the caller passes.
 */
using System;
using System.IO;

using Ellavan.ADA.Common.Snapshot;
using Ellavan.Auditing.Services;

namespace Ellavan.ADA.GroupPolicy
{
   public class GroupPolicySnapshotCollectInfoManager : IGroupPolicySnapshotCollectInfoManager
    {
       private readonly ISettingsStorage<GroupPolicySnapshotCollectInfoContainer> m_Container;

       public GroupPolicySnapshotCollectInfoManager()
       {
           m_Container = new SettingsFileStorage<GroupPolicySnapshotCollectInfoContainer>();
       }

       private ISettingsStorage<GroupPolicySnapshotCollectInfoContainer> Container
       {
           get { return m_Container; }
       }

       /// <summary>
       /// The argument is the snapshot folder, not the file; GetFullPath appends the file name.
       /// </summary>
       public bool TryLoad(string snapshotFilePath, out GroupPolicySnapshotCollectInfoContainer snapshotCollectInfoContainer)
       {
           return Container.TryLoad(GetFullPath(snapshotFilePath), out snapshotCollectInfoContainer);
       }

       /// <summary>
       /// A failed save is only traced as a warning with the target path and is not rethrown, so
       /// callers cannot tell whether the file was written.
       /// </summary>
       public void Save(string snapshotFilePath, GroupPolicySnapshotCollectInfoContainer snapshotCollectInfoContainer)
       {
           string filePath = GetFullPath(snapshotFilePath);
           try
           {
               Container.Save(filePath, snapshotCollectInfoContainer);
           }
           catch (Exception)
           {
               string message = "Failed to save Group Policy snapshot collect info container to " + filePath;
                System.Diagnostics.Trace.TraceWarning(message);
           }

       }

       private string GetFullPath(string snapshotFilePath)
       {
           return Path.Combine(snapshotFilePath, GpConstants.GPSnapshotCollectInfoFileName);
       }

    }
}
