// Written from their callers (the snapshot, retention, repository and event-analysis code): how the
// repository names its time-stamped files and writes times as text. The callers fix only that a
// name and its time convert both ways, so the plainest form is used: the product's own underscore
// time format (DateTimeFunctions.UnderscoreDateTimeFormatWithoutMs), a snapshot prefix and extension.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Ellavan.ADA.Common.Registry;
using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.Common
{
    public static partial class ADSnaps_Shared_functions
    {
        public const string SNAPSHOT_PREFIX = "snapshot_";

        /// <summary>
        /// The time a repository file was named after: the file name, less an optional snapshot prefix,
        /// begins with the time as ConstructFileName writes it.
        /// </summary>
        public static bool TryParseSnapshotDateTime(string file, out DateTime timestamp)
        {
            timestamp = DateTime.MinValue;
            if (string.IsNullOrEmpty(file))
                return false;
            string name = Path.GetFileName(file);
            if (name.StartsWith(SNAPSHOT_PREFIX, StringComparison.OrdinalIgnoreCase))
                name = name.Substring(SNAPSHOT_PREFIX.Length);
            int length = DateTimeFunctions.UnderscoreDateTimeFormatWithoutMs.Length;
            if (name.Length < length)
                return false;
            if (!DateTime.TryParseExact(name.Substring(0, length), DateTimeFunctions.UnderscoreDateTimeFormatWithoutMs, CultureInfo.InvariantCulture, DateTimeStyles.None, out timestamp))
                return false;
            timestamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);
            return true;
        }

        /// <summary>As TryParseSnapshotDateTime; throws FormatException for a name that holds no time.</summary>
        public static DateTime ParseSnapshotDateTime(this string file)
        {
            DateTime timestamp;
            if (!TryParseSnapshotDateTime(file, out timestamp))
                throw new FormatException("No snapshot time in the name " + file);
            return timestamp;
        }

        /// <summary>The times of the snapshots in the folder, oldest first; none when the folder is missing.</summary>
        public static List<DateTime> GetAvailableSnapshots(string dataPath)
        {
            var result = new List<DateTime>();
            if (!Directory.Exists(dataPath))
                return result;
            foreach (string file in Directory.GetFiles(dataPath, SNAPSHOT_PREFIX + "*." + ADSnapshot.GetSnapshotFileExt()))
            {
                DateTime timestamp;
                if (TryParseSnapshotDateTime(file, out timestamp))
                    result.Add(timestamp);
            }
            result.Sort();
            return result;
        }
    }

    public static partial class ADSnapshot
    {
        /// <summary>How change times (whenChanged of change records and snapshots) are written as text.</summary>
        public const string AdSnapshotDataFormat = "yyyy-MM-dd HH:mm:ss";

        private const string SnapshotFileExtension = "snp";

        public static string GetSnapshotFileExt()
        {
            return SnapshotFileExtension;
        }

        /// <summary>The file name of the snapshot taken at the time (without folder).</summary>
        public static string ConstructFileName(DateTime timeOfSnapshot)
        {
            return ADSnaps_Shared_functions.SNAPSHOT_PREFIX + AD_Utils.ConstructFileName(timeOfSnapshot) + "." + GetSnapshotFileExt();
        }

        /// <summary>The times of the domain's snapshots in the repository, oldest first.</summary>
        public static List<DateTime> GetAvailableSnapshots(string repositoryBaseDirectory, string domainName)
        {
            return ADSnaps_Shared_functions.GetAvailableSnapshots(GetDataPath(repositoryBaseDirectory, domainName));
        }

        /// <summary>The domain's folder in the repository.</summary>
        public static string GetDataPath(string repositoryBaseDirectory, string domainName)
        {
            return Path.Combine(repositoryBaseDirectory, domainName);
        }

        /// <summary>The folder of the domain's forest root domain in the repository.</summary>
        public static string GetRootDNSavePath(string repositoryBaseDirectory, string domainName)
        {
            return GetDataPath(repositoryBaseDirectory, ADChangeSecure.GetRootDomainName(domainName));
        }

        public static bool GetRegValIgnoreAuditCheckResultError()
        {
            return Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.IgnoreAuditCheckResultError != 0;
        }

        public static string ConvertDateTimeToString(DateTime time)
        {
            return time.ToString(AdSnapshotDataFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A time written by ConvertDateTimeToString, or any other time text (such as an event's
        /// ISO 8601 time), read as UTC when it names no zone. Throws FormatException for other text.
        /// </summary>
        public static DateTime ParseDateTime(string text)
        {
            DateTime time;
            if (DateTime.TryParseExact(text, AdSnapshotDataFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
                return time;
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        public static DateTime ParseDateTimeEx(string text)
        {
            return ParseDateTime(text);
        }
    }

    public static partial class AD_Utils
    {
        /// <summary>The time as repository file names begin with it.</summary>
        public static string ConstructFileName(DateTime time)
        {
            return time.ToString(DateTimeFunctions.UnderscoreDateTimeFormatWithoutMs, CultureInfo.InvariantCulture);
        }
    }

    public static class DateTimeFileNameExtensions
    {
        public static string ConstructFileName(this DateTime time)
        {
            return AD_Utils.ConstructFileName(time);
        }
    }
}
