// Written from its callers (120 Ellavan.O365.Spa.Core): the string, wildcard, time, file,
// collection and serialization helpers of Ellavan.Spa.Common that stand nowhere else in the tree.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace Ellavan.Spa.Common
{
    public static partial class SecureStringExtensions
    {
        /// <summary>A read-only secure string of the text (null for null).</summary>
        public static SecureString ToSecureString(this string value)
        {
            if (value == null)
                return null;
            var result = new SecureString();
            foreach (var c in value)
                result.AppendChar(c);
            result.MakeReadOnly();
            return result;
        }
    }

    /// <summary>Wildcard matching: '*' stands for any text, '?' for one character; the whole text must match.</summary>
    public static class RegexUtils
    {
        public static bool IsMatchWildcard(string pattern, string value)
        {
            return IsMatchWildcard(pattern, value, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsMatchWildcard(string pattern, string value, StringComparison comparison)
        {
            if (pattern == null || value == null)
                return false;
            var options = comparison == StringComparison.Ordinal || comparison == StringComparison.CurrentCulture || comparison == StringComparison.InvariantCulture
                ? RegexOptions.None
                : RegexOptions.IgnoreCase;
            var regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(value, regex, options | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        }
    }

    /// <summary>URL wildcard matching: a trailing "/*" on either side also matches the address itself.</summary>
    public static class UrlUtils
    {
        private const string Wildcard = "/*";

        public static bool IsMatchWildcard(string pattern, string url)
        {
            if (pattern == null || url == null)
                return false;
            return RegexUtils.IsMatchWildcard(TrimWildcard(pattern), TrimWildcard(url));
        }

        /// <summary>
        /// The site collection of an address: scheme, host and, under a managed path ("sites" or
        /// "teams"), the collection's name; the root site collection otherwise.
        /// </summary>
        public static string ExtractSiteCollection(string url)
        {
            if (url == null)
                return null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return url;
            var root = uri.GetLeftPart(UriPartial.Authority);
            var segments = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length >= 2 && (string.Equals(segments[0], "sites", StringComparison.OrdinalIgnoreCase) || string.Equals(segments[0], "teams", StringComparison.OrdinalIgnoreCase)))
                return root + "/" + segments[0] + "/" + segments[1];
            return root;
        }

        private static string TrimWildcard(string value)
        {
            return value.EndsWith(Wildcard, StringComparison.OrdinalIgnoreCase) ? value.Remove(value.LastIndexOf('/')) : value;
        }
    }

    public static class StringExtensions
    {
        /// <summary>Whether value matches this wildcard pattern (case ignored unless comparison says otherwise).</summary>
        public static bool IsMatchWildcard(this string pattern, string value, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {
            return RegexUtils.IsMatchWildcard(pattern, value, comparison);
        }
    }

    /// <summary>Time texts of events.</summary>
    public static class DateTimeHelper
    {
        /// <summary>The local time with its offset from UTC, e.g. "2026-12-13 10:00:00 (UTC+01:00)".</summary>
        public static string GetDateTimeWithTimeZoneString(DateTime time)
        {
            var local = time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time;
            var offset = TimeZoneInfo.Local.GetUtcOffset(local);
            return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} (UTC{1}{2:hh\\:mm})",
                local, offset < TimeSpan.Zero ? "-" : "+", offset.Duration());
        }

        // Read by 143 (Ellavan.Spa.Common.Sit): session folder names and stored times. The folder
        // name is the UTC time to the minute, as 062's SessionHelper names the Common.Sit sessions.
        public static string ConvertToUniversalTimeZoneString(DateTime time)
        {
            return time.ToUniversalTime().ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);
        }

        public static bool TryConvertFromUniversalTimeZoneString(string text, out DateTime time)
        {
            return DateTime.TryParseExact(text, "yyyyMMddHHmm", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time);
        }

        /// <summary>126's snapshot entities: the time written by ConvertToUniversalTimeZoneString; text in another form throws.</summary>
        public static DateTime ConvertFromUniversalTimeZoneString(string text)
        {
            if (!TryConvertFromUniversalTimeZoneString(text, out DateTime time))
                throw new FormatException("Not a universal time string: " + text);
            return time;
        }

        /// <summary>Ticks of the time in UTC (0 for DateTime.MinValue, which stands for "never").</summary>
        public static long ConvertToUtcTicks(DateTime time)
        {
            return time == DateTime.MinValue ? 0 : time.ToUniversalTime().Ticks;
        }

        public static DateTime ConvertFromUtcTicks(long ticks)
        {
            return ticks == 0 ? DateTime.MinValue : new DateTime(ticks, DateTimeKind.Utc);
        }
    }

    public static partial class TimeUtils
    {
        /// <summary>Compares the two instants in UTC.</summary>
        public static int Compare(DateTime first, DateTime second)
        {
            return first.ToUniversalTime().CompareTo(second.ToUniversalTime());
        }

        public static TimeSpan Min(TimeSpan first, TimeSpan second)
        {
            return first <= second ? first : second;
        }
    }

    public static partial class FileUtils
    {
        /// <summary>The files of the folder that match the pattern; none for a missing folder.</summary>
        public static IEnumerable<string> GetFiles(string folder, string searchPattern, SearchOption searchOption)
        {
            if (!Directory.Exists(folder))
                return Enumerable.Empty<string>();
            return Directory.GetFiles(folder, searchPattern, searchOption);
        }
    }

    public static partial class Utils
    {
        /// <summary>The object as T, or the default of T when it is null or of another type.</summary>
        public static T SafeCast<T>(object source)
        {
            return source is T result ? result : default(T);
        }

        /// <summary>Disposes the resource when it is disposable and disposing is set.</summary>
        public static void DisposeManagedResourceIfNeeded(object resource, bool disposing)
        {
            if (disposing)
                (resource as IDisposable)?.Dispose();
        }
    }

    public static partial class CollectionExtensions
    {
        public static void AddRange<T>(this HashSet<T> target, IEnumerable<T> items)
        {
            foreach (var item in items)
                target.Add(item);
        }

        /// <summary>A new dictionary with the same comparer; each set value is copied too.</summary>
        public static Dictionary<TKey, HashSet<T>> Clone<TKey, T>(this Dictionary<TKey, HashSet<T>> source, CreateStrategy strategy)
        {
            return source.ToDictionary(x => x.Key, x => x.Value?.Clone(strategy), source.Comparer);
        }
    }

    public partial class DataContractHelper<T>
    {
        public void SerializeToJson(Stream stream, T obj)
        {
            using (var writer = JsonReaderWriterFactory.CreateJsonWriter(stream, encoding, false))
                new DataContractJsonSerializer(typeof(T)).WriteObject(writer, obj);
        }

        public T DeserializeFromJson(Stream stream)
        {
            return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
        }

        public T DeserializeFromJson(string text)
        {
            using (var stream = new MemoryStream(encoding.GetBytes(text ?? string.Empty)))
                return DeserializeFromJson(stream);
        }
    }
}
