// Part of Ellavan.Vma.Common (namespace Ellavan.Vma.ChangeProcessing), missing from the tree and
// written from its callers (176's SnapshotProcessor): one change processing session of a scope
// item, the snapshot files around it, the comparison of two snapshots and the consumer that keeps
// the changes (the session's events file, see SnapshotHelper).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EllaVanLib.DataBase.CRVM;
using Ellavan.Common.Compression;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Logging;

namespace Ellavan.Vma.ChangeProcessing
{
    public sealed class CrvmSession
    {
        public string MonitoringPlan { get; set; }
        public string ServerName { get; set; }
        public string[] AuditTargets { get; set; }
        public string[] ADADomains { get; set; }
        public bool IsSit { get; set; }
        public bool CompactSnapshot { get; set; }
        public bool UsageStatistics { get; set; }
        public CRVMObjectHandler ObjectHandler { get; set; }
        public DateTime DateTimeGenerated { get; set; }
        public string PreviousSnapshotFileName { get; set; }
        public string SnapshotFileName { get; set; }
        public string SessionIds { get; set; }
        public string SitSessionIds { get; set; }
        public string TargetSystem { get; set; }
        public string TargetVersion { get; set; }
        public bool IsSucceded { get; set; }
    }

    public static class StorageHelper
    {
        /// <summary>The files of one snapshot: every file of its folder with the same stem (e.g. x.tmp.snp, x.tmp.evt).</summary>
        public static IEnumerable<string> GetStorageFiles(string snapshotFileName)
        {
            string folder = Path.GetDirectoryName(snapshotFileName);
            string stem = Path.GetFileNameWithoutExtension(snapshotFileName);
            return Directory.GetFiles(folder, stem + ".*").Where(f => Path.GetFileNameWithoutExtension(f) == stem);
        }

        /// <summary>The other files of the snapshot's folder, newest first.</summary>
        public static IEnumerable<string> GetNotStorageFiles(string snapshotFileName)
        {
            var own = new HashSet<string>(GetStorageFiles(snapshotFileName), StringComparer.OrdinalIgnoreCase);
            return Directory.GetFiles(Path.GetDirectoryName(snapshotFileName))
                .Where(f => !own.Contains(f))
                .OrderByDescending(f => Path.GetFileName(f), StringComparer.Ordinal);
        }

        /// <summary>The files with the extension given (".snp"), ignoring case.</summary>
        public static IEnumerable<string> FilterFilesByExtension(this IEnumerable<string> files, string extension)
        {
            return files.Where(f => string.Equals(Path.GetExtension(f), extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The object lines of a snapshot (the meta info line left out).</summary>
        public static IEnumerable<string> ReadSnapshotLines(string snapshotFileName, CancellationToken ct)
        {
            using (var stream = new ZipArchiveStream(snapshotFileName, CompressionMode.Decompress, true))
            using (var reader = new StreamReader(stream, Encoding.Unicode))
            {
                stream.GetNextEntry();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    ct.ThrowIfCancellationRequested();
                    line = line.Trim();
                    if (line.Length > 0 && !line.StartsWith(SnapshotHelper.GetMetaInfoPrefix()))
                        yield return line;
                }
            }
        }
    }

    /// <summary>Compares the previous snapshot of an item with the new one, object line by line.</summary>
    public sealed class SnapshotsComparer
    {
        private readonly string _monitoringPlan;
        private readonly string _serverName;
        private readonly string[] _auditTargets;
        private readonly CancellationToken _ct;

        public SnapshotsComparer(string monitoringPlan, string serverName, string[] auditTargets, CancellationToken ct)
        {
            _monitoringPlan = monitoringPlan;
            _serverName = serverName;
            _auditTargets = auditTargets;
            _ct = ct;
        }

        /// <summary>
        /// Lines only in the new snapshot are added, lines only in the previous one removed; with no
        /// previous snapshot there are no changes (the first snapshot is the base).
        /// </summary>
        public CRVMChanges Compare(string sessionIds, string targetSystem, string targetVersion, CRVMObjectHandler objectHandler, string previousSnapshotFileName, string snapshotFileName)
        {
            var changes = new CRVMChanges(targetSystem, targetVersion, previousSnapshotFileName, snapshotFileName) { SessionIds = sessionIds };
            if (string.IsNullOrEmpty(previousSnapshotFileName))
                return changes;

            var previous = new HashSet<string>(StorageHelper.ReadSnapshotLines(previousSnapshotFileName, _ct), StringComparer.Ordinal);
            var current = new HashSet<string>(StorageHelper.ReadSnapshotLines(snapshotFileName, _ct), StringComparer.Ordinal);
            changes.Added.AddRange(current.Where(l => !previous.Contains(l) && InTargets(l)));
            changes.Removed.AddRange(previous.Where(l => !current.Contains(l) && InTargets(l)));
            System.Diagnostics.Trace.TraceInformation($"{_monitoringPlan}/{_serverName}: {changes.Added.Count} added, {changes.Removed.Count} removed");
            return changes;
        }

        /// <summary>With audit targets given, only lines that name one of them count.</summary>
        private bool InTargets(string line) =>
            _auditTargets == null || _auditTargets.Length == 0 || _auditTargets.Any(t => line.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0);
    }

    public interface ICrvmChangesConsumer
    {
        void AddChanges(CRVMChanges changes);
    }

    public static class CrvmChangesConsumerFactory
    {
        public static ICrvmChangesConsumer GetConsumer(TaskInfo task, CrvmSession session, CancellationToken ct, IHealthDataProvider healthData, Action finalizeSnapshot)
        {
            return new EventsFileConsumer(session, ct, finalizeSnapshot);
        }

        /// <summary>
        /// Writes the changes to the session's events file (same stem as the snapshot, .evt; "+ line"
        /// added, "- line" removed), then finalizes the snapshot files.
        /// </summary>
        private sealed class EventsFileConsumer : ICrvmChangesConsumer
        {
            private readonly CrvmSession _session;
            private readonly CancellationToken _ct;
            private readonly Action _finalizeSnapshot;

            public EventsFileConsumer(CrvmSession session, CancellationToken ct, Action finalizeSnapshot)
            {
                _session = session;
                _ct = ct;
                _finalizeSnapshot = finalizeSnapshot;
            }

            public void AddChanges(CRVMChanges changes)
            {
                _ct.ThrowIfCancellationRequested();
                string eventsFile = Path.ChangeExtension(_session.SnapshotFileName, SnapshotHelper.GetEventsFileExt());
                var lines = new List<string> { $"{SnapshotHelper.GetMetaInfoPrefix()} Target={changes.TargetSystem};Version={changes.TargetVersion};Sessions={changes.SessionIds}" };
                lines.AddRange(changes.Added.Select(l => "+ " + l));
                lines.AddRange(changes.Removed.Select(l => "- " + l));
                File.WriteAllLines(eventsFile, lines, Encoding.Unicode);
                _finalizeSnapshot?.Invoke();
            }
        }
    }
}
