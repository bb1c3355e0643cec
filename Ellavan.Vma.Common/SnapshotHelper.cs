// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176, 163): the
// snapshot files of a scope item folder. A snapshot is <yyyyMMddHHmmss>.snp (Ellavan.Common.Compression
// zip stream, one Unicode text entry: a meta info line "#META Target=<system>;Version=<version>", then
// one line per object); its changes go to <same stem>.evt. While a run writes them they carry the
// temporary mark: <stem>.tmp.snp.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.Vma.Common.Logging;

namespace Ellavan.Vma.Common
{
    public static class SnapshotHelper
    {
        private const string DateFormat = "yyyyMMddHHmmss";
        private const string TempMark = ".tmp";
        private const string MetaInfoPrefix = "#META";

        public static string GetSnapshotFileExt() => "snp";
        public static string GetEventsFileExt() => "evt";
        public static string GetMetaInfoPrefix() => MetaInfoPrefix;

        /// <summary>The Target= value of a meta info line; null when it has none.</summary>
        public static string GetTarget(string metaInfoLine) => GetMetaValue(metaInfoLine, "Target");

        public static string GetMetaValue(string metaInfoLine, string name)
        {
            string body = metaInfoLine.Trim();
            if (body.StartsWith(MetaInfoPrefix))
                body = body.Substring(MetaInfoPrefix.Length);
            return body.Split(';').Select(p => p.Trim().Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2 && p[0].Equals(name, StringComparison.OrdinalIgnoreCase))
                .Select(p => p[1]).FirstOrDefault();
        }

        /// <summary>The folder of the item's state-in-time files when it has one, else its data folder.</summary>
        public static string GetDataPath(string sitSavePath, string dataPath) => string.IsNullOrEmpty(sitSavePath) ? dataPath : sitSavePath;

        /// <summary>The name of a new snapshot of the folder, with the temporary mark when it is still written.</summary>
        public static string GetSnapshotFileName(string dataPath, DateTime generated, bool temporary)
        {
            return Path.Combine(dataPath, generated.ToString(DateFormat, CultureInfo.InvariantCulture) + (temporary ? TempMark : string.Empty) + "." + GetSnapshotFileExt());
        }

        /// <summary>The time in a snapshot's name; a name of another form throws FormatException.</summary>
        public static DateTime ParseFileName(string fileName, bool universalTime)
        {
            string stem = Path.GetFileName(RemoveTempMark(fileName)).Split('.')[0];
            return DateTime.ParseExact(stem, DateFormat, CultureInfo.InvariantCulture,
                universalTime ? DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal : DateTimeStyles.AssumeLocal);
        }

        public static bool ContainsTempMark(string fileName) => Path.GetFileName(fileName ?? string.Empty).Contains(TempMark + ".");

        public static string RemoveTempMark(string fileName)
        {
            string name = Path.GetFileName(fileName);
            string cleaned = name.Replace(TempMark + ".", ".");
            return fileName.Substring(0, fileName.Length - name.Length) + cleaned;
        }

        /// <summary>The files a run left with the temporary mark.</summary>
        public static IEnumerable<string> GetTempFiles(string dataPath)
        {
            return Directory.Exists(dataPath) ? Directory.GetFiles(dataPath).Where(ContainsTempMark) : Enumerable.Empty<string>();
        }

        /// <summary>The newest finished snapshot of the folder; null when there is none.</summary>
        public static string GetLatestSnapshot(string dataPath)
        {
            if (string.IsNullOrEmpty(dataPath) || !Directory.Exists(dataPath))
                return null;
            return Directory.GetFiles(dataPath, "*." + GetSnapshotFileExt())
                .Where(f => !ContainsTempMark(f) && TryParse(f))
                .OrderByDescending(f => Path.GetFileName(f), StringComparer.Ordinal)
                .FirstOrDefault();
        }

        /// <summary>True when the item's folder under savePath already holds a snapshot.</summary>
        public static bool InitialSnapshotExists(string folderName, string savePath)
        {
            return GetLatestSnapshot(Path.Combine(savePath, folderName)) != null;
        }

        /// <summary>
        /// Collects the audited system through the VMware API agent of the run's API folder. No agent
        /// can be had here (no VMware API, no vCenter): the run ends as for an agent that does not
        /// match its system.
        /// </summary>
        public static (string sessionIds, string targetSystem, string targetVersion) CreateSnapshot(TaskInfo task, string snapshotFileName,
            DateTime previousDateTime, DateTime generatedDateTime, bool usageStatistics, CRVMObjectHandler objectHandler, string[] auditTargets,
            bool compactSnapshot, bool isSit, string[] adaDomains, IHealthDataProvider healthData, CancellationToken ct, bool followSymLinks, Action<string> progressLogAction)
        {
            ct.ThrowIfCancellationRequested();
            progressLogAction?.Invoke("Collecting " + task.ServerName + " into " + snapshotFileName);
            throw new ApiNotMatchingException("No VMware API agent is available to collect " + task.ServerName);
        }

        private static bool TryParse(string fileName)
        {
            try
            {
                ParseFileName(fileName, false);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
