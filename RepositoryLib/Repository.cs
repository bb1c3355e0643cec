// Part of RepositoryLib, missing from the tree and written from its callers (004 EventManager): the
// file layout of ELM's event repository. Each computer has a folder; each stored piece of a log is
// a file named &lt;log hash&gt;_&lt;first record&gt;_&lt;first time&gt;_&lt;last record&gt;_&lt;last time&gt;.evt (times as
// yyyyMMddHHmmss UTC); a name may carry the computer in front, &lt;computer&gt;_&lt;...&gt;.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RepositoryLib
{
    public static class SafeRepository
    {
        const string TimeFormat = "yyyyMMddHHmmss";

        /// <summary>The five parts of a stored file's name (without its folder), or null when it is not one.</summary>
        public static string[] TryParse1(string fileName)
        {
            var parts = Path.GetFileNameWithoutExtension(fileName ?? string.Empty).Split('_');
            return parts.Length == 5 && IsNumber(parts[1]) && IsTime(parts[2]) && IsNumber(parts[3]) && IsTime(parts[4]) ? parts : null;
        }

        /// <summary>The computer and the five parts of a name that carries its computer, or null.</summary>
        public static string[] TryParse4(string fileName)
        {
            var name = Path.GetFileNameWithoutExtension(fileName ?? string.Empty);
            var at = name.IndexOf('_');
            if (at <= 0) return null;
            var rest = TryParse1(name.Substring(at + 1));
            return rest == null ? null : new[] { name.Substring(0, at) }.Concat(rest).ToArray();
        }

        public static bool ParseEventFileName(string fileName, string computer, out string logName, out uint firstRecord, out DateTime firstTime, out uint lastRecord, out DateTime lastTime)
        {
            logName = string.Empty;
            firstRecord = lastRecord = 0;
            firstTime = lastTime = DateTime.MinValue;
            var parts = TryParse1(fileName) ?? TryParse4(fileName)?.Skip(1).ToArray();
            if (parts == null) return false;
            logName = parts[0];
            firstRecord = uint.Parse(parts[1], CultureInfo.InvariantCulture);
            firstTime = ParseTime(parts[2]);
            lastRecord = uint.Parse(parts[3], CultureInfo.InvariantCulture);
            lastTime = ParseTime(parts[4]);
            return true;
        }

        public static string CreateFileName(string logHash, uint firstRecord, DateTime firstTime, uint lastRecord, DateTime lastTime) =>
            string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}_{3}_{4}.evt", logHash, firstRecord, firstTime.ToUniversalTime().ToString(TimeFormat, CultureInfo.InvariantCulture), lastRecord, lastTime.ToUniversalTime().ToString(TimeFormat, CultureInfo.InvariantCulture));

        internal static DateTime ParseTime(string text) => DateTime.SpecifyKind(DateTime.ParseExact(text, TimeFormat, CultureInfo.InvariantCulture), DateTimeKind.Utc);

        static bool IsNumber(string text) => uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out _);

        static bool IsTime(string text) => DateTime.TryParseExact(text, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
    }

    public static class Repository
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>A time of the Windows event log (seconds since 1970, UTC).</summary>
        public static DateTime DWORDToTime(uint seconds) => Epoch.AddSeconds(seconds);

        public static bool IsDateBetween(DateTime date, DateTime from, DateTime to) => date >= from && date <= to;

        /// <summary>The computers of a repository: its folders.</summary>
        public static List<string> GetComputers(string repositoryPath) =>
            Directory.Exists(repositoryPath) ? Directory.GetDirectories(repositoryPath).Select(Path.GetFileName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList() : new List<string>();

        /// <summary>The computer a "&lt;computer&gt;_&lt;...&gt;" file name carries (the text before the first '_').</summary>
        public static string GetComputerNameFromLogName(string fileName)
        {
            var name = Path.GetFileName(fileName ?? string.Empty);
            var at = name.IndexOf('_');
            return at > 0 ? name.Substring(0, at) : name;
        }

        /// <summary>Parses a stored file's full path: its computer (the folder) and the parts of its name.</summary>
        public static bool ParseEventFileName(string path, out string computer, out string logName, out uint firstRecord, out DateTime firstTime, out uint lastRecord, out DateTime lastTime)
        {
            computer = Path.GetFileName(Path.GetDirectoryName(path) ?? string.Empty);
            return SafeRepository.ParseEventFileName(Path.GetFileName(path), computer, out logName, out firstRecord, out firstTime, out lastRecord, out lastTime);
        }

        /// <summary>
        /// Deletes the stored files of a computer's folder whose last event is older than the
        /// expiration date, and gives the log hashes that still have files.
        /// </summary>
        public static List<string> ManageOldEvents(string computerFolder, DateTime expirationDate, bool recursive)
        {
            var kept = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in Directory.GetFiles(computerFolder, "*.evt", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                if (!SafeRepository.ParseEventFileName(Path.GetFileName(file), null, out var log, out _, out _, out _, out var last))
                    continue;
                if (last.ToLocalTime() < expirationDate)
                    File.Delete(file);
                else
                    kept.Add(log);
            }
            return kept.ToList();
        }

        /// <summary>
        /// The position after which collection of a log resumes: the highest last record of the
        /// log's stored files (first stays as given when there is none).
        /// </summary>
        public static void GetLastStoredEvent(string repository, string randomAccessPrefix, string logHash, ref uint firstRecordOrderNumber, ref uint lastRecordIndex, bool recursive, List<string> files)
        {
            foreach (var file in files)
            {
                var parts = SafeRepository.TryParse1(Path.GetFileName(file));
                if (parts == null || !StringComparer.OrdinalIgnoreCase.Equals(parts[0], logHash)) continue;
                var last = uint.Parse(parts[3], CultureInfo.InvariantCulture);
                if (last > firstRecordOrderNumber) firstRecordOrderNumber = last;
            }
        }
    }

    /// <summary>One stored file of a log, ordered by its first record.</summary>
    public class AdevtFile : IComparable<AdevtFile>
    {
        public AdevtFile(string fileName)
        {
            FileName = fileName;
            SafeRepository.ParseEventFileName(Path.GetFileName(fileName), null, out var log, out var first, out var firstTime, out var last, out var lastTime);
            LogHash = log;
            StartRecordNumber = first;
            StartDateTime = firstTime;
            EndRecordNumber = last;
            EndDateTime = lastTime;
        }

        public string FileName { get; }
        public string LogHash { get; }
        public uint StartRecordNumber { get; }
        public DateTime StartDateTime { get; }
        public uint EndRecordNumber { get; }
        public DateTime EndDateTime { get; }

        public static string CreateNewFileName(string logHash, uint startRecord, DateTime startTime, uint endRecord, DateTime endTime) =>
            SafeRepository.CreateFileName(logHash, startRecord, startTime, endRecord, endTime);

        public int CompareTo(AdevtFile other) => other == null ? 1 : StartRecordNumber.CompareTo(other.StartRecordNumber);
    }

    /// <summary>The collection errors and warnings not to report: one text a line in Omission.txt of the folder.</summary>
    public class Omission
    {
        readonly List<string> texts = new List<string>();

        public Omission(string folder)
        {
            var file = Path.Combine(folder ?? string.Empty, "Omission.txt");
            if (File.Exists(file))
                texts.AddRange(File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")));
        }

        public bool IsOmitErrOrWarning(string text) =>
            !string.IsNullOrEmpty(text) && texts.Any(t => text.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0);
    }
}
