using System;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Written from its caller (ActiveDirectorySnapshotCollector): saves the domain's snapshot
    /// through the configured native dumper into the domain's folder of the repository, where
    /// GetAvailableSnapshots finds it, retrying a failed dump.
    /// </summary>
    public static partial class ADSnapshot
    {
        /// <summary>
        /// snapshotName is the file name (its time is read back from it); errorLogName is the
        /// dumper's error log beside it. Logon sessions are kept by the event collection, so
        /// logonSessionStorageEnabled only goes to the trace. The last failure is thrown.
        /// </summary>
        public static void SaveSnapshot(CTaskInfo taskInfo, out string snapshotName, out string errorLogName, bool logonSessionStorageEnabled, int attempts)
        {
            string folder = GetDataPath(taskInfo.Repository.BaseDirectory, taskInfo.DomainName);
            Directory.CreateDirectory(folder);
            string omitPath = FileFolderOperations.GetDataFolderForManagedObject(eSessionProvider.espADCR, EllaVanFolders.OmitLists, taskInfo.DomainName);
            string domainDn = Singleton<DomainConfiguration>.Instance.GetDomainDN(taskInfo.DomainName);
            Trace.TraceInformation("ADSnapshot.SaveSnapshot: {0}, logon session storage {1}", taskInfo.DomainName, logonSessionStorageEnabled);

            for (int attempt = 1; ; attempt++)
            {
                snapshotName = ConstructFileName(DateTime.UtcNow);
                errorLogName = Path.ChangeExtension(snapshotName, "log");
                try
                {
                    AddumperCallerSingleton.Instance.SaveADDump(domainDn, taskInfo.DomainName, omitPath,
                        Path.Combine(folder, snapshotName), Path.Combine(folder, errorLogName));
                    return;
                }
                catch (Exception ex) when (attempt < attempts)
                {
                    Trace.TraceWarning("ADSnapshot.SaveSnapshot: attempt {0} failed: {1}", attempt, ex);
                }
            }
        }
    }
}
