/*
 * Reads plain-text filter files into case-insensitive string sets, integer ID sets or converted
 * lists, and loads or saves JSON and XML configuration objects. Every text loader goes through
 * LoadLines, which runs LoadSimpleLines inside SafeClause. A missing file yields an empty set,
 * each line is trimmed, comment lines are dropped, and lines that differ only in case collapse
 * into one entry. SafeClause lets access-denied and file-not-found errors pass unchanged and wraps
 * any other failure with FileUtils.CreateFileLoadException. The typed loaders add integer parsing
 * or a caller-supplied converter on top of those lines and discard values that fail to convert.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Common.Logging;

using Ellavan.Spa.Common.UserAgent;
using Ellavan.Common.Sit.Converter;

namespace Ellavan.Spa.Common.Core.Configurations
{
    /// <summary>
    /// Helper class used for loading and saving managed object configuration files.
    /// </summary>
    public static partial class ManagedObjectConfigurationHelper
    {
        private static readonly ILog log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This and the similar wrappers below differ only in their log text; each returns the set
        /// from LoadLines, so membership checks against it ignore case.
        /// </summary>
        public static HashSet<string> LoadExcludedItemLocations(string fileName)
        {
            log.DebugFormat(CultureInfo.InvariantCulture, "Loading exclusion set file: {0}", fileName);
            return LoadLines(fileName);
        }

        public static HashSet<string> LoadSiteCollectionPatterns(string fileName)
        {
            log.DebugFormat(CultureInfo.InvariantCulture, "Loading site collection filter file: {0}", fileName);
            return LoadLines(fileName);
        }

        public static HashSet<string> LoadExcludedSitItemLocations(string fileName)
        {
            log.DebugFormat(CultureInfo.InvariantCulture, "Loading sit exclusion set file: {0}", fileName);
            return LoadLines(fileName);
        }

        public static HashSet<string> LoadExcludedSitSiteCollections(string fileName)
        {
            log.DebugFormat(CultureInfo.InvariantCulture, "Loading exclude site collection filter file: {0}", fileName);
            return LoadLines(fileName);
        }

        public static HashSet<string> LoadExcludedAicSiteCollections(string fileName)
        {
            log.DebugFormat(CultureInfo.InvariantCulture, "Loading exclude site collection filter file: {0}", fileName);
            return LoadLines(fileName);
        }

        public static HashSet<string> LoadIncludedSitSiteCollections(string fileName)
        {
            log.DebugFormat(CultureInfo.InvariantCulture, "Loading include site collection filter file: {0}", fileName);
            return LoadLines(fileName);
        }

        public static HashSet<string> LoadIncludedSitSharingLinkContentTypes(string fileName)
        {
            log.DebugFormat(CultureInfo.InvariantCulture, "Loading top-level sharing filter file: {0}", fileName);
            return LoadLines(fileName);
        }

        public static HashSet<string> LoadExcludedAccounts(string fileName)
        {
            log.DebugFormat(CultureInfo.InvariantCulture, "Loading excluded account file: {0}", fileName);
            return LoadLines(fileName);
        }

        /// <summary>
        /// Lines that are not integers are logged and skipped rather than failing the load; see
        /// ConvertToIds.
        /// </summary>
        public static HashSet<int> LoadExcludedEventLogId(string fileName)
        {
            log.DebugFormat(CultureInfo.InvariantCulture, "Loading excluded EventLog file: {0}", fileName);
            return LoadEventsId(fileName);
        }

        public static HashSet<string> LoadExcludedViewItemLocations(string fileName)
        {
            log.DebugFormat(CultureInfo.InvariantCulture, "Loading exclusion set file: {0}", fileName);
            return LoadLines(fileName);
        }

        public static List<ScRequestMode> LoadScRequestModeSet(string fileName, IConverter<string, ScRequestMode> converter)
        {
            log.DebugFormat(CultureInfo.InvariantCulture, "Loading SC request mode list: {0}", fileName);
            var lines = LoadLines(fileName);
            // Trimming and blank-line filtering happen again here because LoadSimpleLines keeps
            // empty lines, and null converter results are dropped. The source is a HashSet, so
            // duplicates are already merged and the list follows set enumeration order, which is
            // not necessarily file order.
            return lines.Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s) && !IsCommentString(s))
                .Select(converter.Convert).Where(c => c != null).ToList();
        }

        public static HashSet<UserAgentApplicationPattern> LoadUserAgentPatterns(string fileName, IConverter<string, UserAgentApplicationPattern> converter)
        {
            log.DebugFormat(CultureInfo.InvariantCulture, "Loading user agent pattern list: {0}", fileName);
            var lines = LoadLines(fileName);
            // This uses the same pipeline as the request mode loader, but the result is a set, so
            // patterns that compare equal under the pattern type's equality merge.
            return lines.Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s) && !IsCommentString(s))
                .Select(converter.Convert).Where(c => c != null).ToHashSet();
        }

        public static void SaveJsonConfiguration<T>(string fileName, T obj, System.Text.Encoding encoding) where T : class
        {
            JsonUtils.SaveObject(fileName, obj, encoding);
        }

        /// <summary>The object saved by SaveJsonConfiguration (120: the tenants file).</summary>
        public static T LoadJsonConfiguration<T>(string fileName, System.Text.Encoding encoding) where T : class
        {
            // File.ReadAllText throws FileNotFoundException for a missing file, and SafeClause
            // rethrows it unchanged, unlike the text loaders, which return an empty set.
            return SafeClause(fileName, name => new DataContractHelper<T>(encoding).DeserializeFromJson(File.ReadAllText(name, encoding)));
        }

        public static HashSet<int> LoadEventsId(string fileName)
        {
            // Parsing runs lazily after SafeClause has returned, so a bad ID never becomes a load
            // exception; it is only logged.
            return ConvertToIds(LoadLines(fileName)).ToHashSet();
        }

        public static HashSet<string> LoadLines(string fileName)
        {
            return SafeClause(fileName, LoadSimpleLines);
        }

        public static T LoadXmlConfiguration<T>(string fileName)
        {
            return SafeClause(fileName, XmlUtils.LoadObject<T>);
        }

        public static HashSet<string> LoadSimpleLines(string fileName)
        {
            // XOR with true negates File.Exists, so a missing file gives an empty set instead of
            // an exception. Empty lines are not removed here, so the set can contain an empty
            // string.
            return File.Exists(fileName) ^ true ? Enumerable.Empty<string>().ToLinesCollection() :
                File.ReadAllLines(fileName).Select(s => s.Trim()).Where(s => !IsCommentString(s)).ToLinesCollection();
        }

        public static IEnumerable<int> ConvertToIds(this IEnumerable<string> source)
        {
            foreach (string value in source)
            {
                // For example, "4625" yields 4625, while "abc" or an empty line fails TryParse and
                // is logged instead.
                if (int.TryParse(value, out var Id))
                {
                    yield return Id;
                }
                else
                {
                    log.ErrorFormat(CultureInfo.InvariantCulture, "Ignore invalid event log ID={0}", value);
                }
            }
        }

        private static T SafeClause<T>(string fileName, Func<string, T> clause)
        {
            try
            {
                return clause(fileName);
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch (FileNotFoundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw FileUtils.CreateFileLoadException(fileName, ex);
            }
        }

        private static HashSet<string> ToLinesCollection(this IEnumerable<string> values)
        {
            // The ordinal case-insensitive comparer makes "Site" and "SITE" one entry and makes
            // lookups ignore case; a null source yields an empty set with the same comparer.
            return values == null ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                : new HashSet<string>(values, StringComparer.OrdinalIgnoreCase);
        }

        private static bool IsCommentString(string value)
        {
            // TrimStart lets the check work on untrimmed input, and the prefix comparison ignores
            // case.
            return value.TrimStart().StartsWith(Constants.CommentSymbol, StringComparison.OrdinalIgnoreCase);
        }
    }
}
