// Part of EllaVanLib, missing from the tree and written from its callers (176's SnapshotProcessor,
// Ellavan.Vma.ChangeProcessing): the changes found between two snapshots of an audited system.
using System.Collections.Generic;

namespace EllaVanLib.DataBase.CRVM
{
    public sealed class CRVMChanges
    {
        public CRVMChanges(string targetSystem, string targetVersion, string previousSnapshotFileName, string snapshotFileName)
        {
            TargetSystem = targetSystem;
            TargetVersion = targetVersion;
            PreviousSnapshotFileName = previousSnapshotFileName;
            SnapshotFileName = snapshotFileName;
        }

        public string TargetSystem { get; }
        public string TargetVersion { get; }
        public string PreviousSnapshotFileName { get; }
        public string SnapshotFileName { get; }
        /// <summary>The session ids the changes belong to, ';'-separated.</summary>
        public string SessionIds { get; set; }
        /// <summary>Snapshot entries (one line each) only in the new snapshot.</summary>
        public List<string> Added { get; } = new List<string>();
        /// <summary>Snapshot entries only in the previous snapshot.</summary>
        public List<string> Removed { get; } = new List<string>();

        public int Count => Added.Count + Removed.Count;
    }
}
