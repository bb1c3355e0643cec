// Lost from the tree: the small extension methods that this part's files call on lists, strings,
// dates and dump lists. No assembly in the build holds them; they are written here, internal to
// this part, from their callers. (If Ellavan.Common.Services gains them, these go.)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Time;

namespace Ellavan.O365.AzureAd
{
    internal static class CollectionExtensions
    {
        /// <summary>
        /// Splits the sequence into arrays of at most size items, in order; the last one may be
        /// shorter (the Teams membership batches).
        /// </summary>
        public static IEnumerable<T[]> Chunk<T>(this IEnumerable<T> items, int size)
        {
            if (size < 1)
                throw new ArgumentOutOfRangeException(nameof(size));
            var chunk = new List<T>(size);
            foreach (var item in items)
            {
                chunk.Add(item);
                if (chunk.Count == size)
                {
                    yield return chunk.ToArray();
                    chunk.Clear();
                }
            }
            if (chunk.Count > 0)
                yield return chunk.ToArray();
        }

        /// <summary>True for a null or empty sequence.</summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

        /// <summary>True for a sequence with at least one item.</summary>
        public static bool IsNotEmpty<T>(this IEnumerable<T> items) => items != null && items.Any();

        public static bool IsAny<T>(this IEnumerable<T> items) => items.IsNotEmpty();

        public static bool AnySafe<T>(this IEnumerable<T> items) => items.IsNotEmpty();

        public static bool IsSet<T>(this IEnumerable<T> items) => items.IsNotEmpty();

        /// <summary>True when at least one item is not null.</summary>
        public static bool OneIsNotNull<T>(this IEnumerable<T> items) where T : class => items != null && items.Any(i => i != null);

        /// <summary>True when at least one value is a non-empty string.</summary>
        public static bool IsNonEmpty(this IEnumerable<string> values) => values != null && values.Any(v => !string.IsNullOrEmpty(v));

        public static void SafeDelete(this IEnumerable<DumpInfo> dumps) => DumpInfoServices.SafeDelete(dumps);
    }

    internal static class StringExtensions
    {
        public static string Fmt(this string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);

        public static string ToTitleCase(this string value) => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(value);

        /// <summary>The first length characters, or the whole string when it is shorter.</summary>
        public static string SafeSubstringFromBegining(this string value, int length)
        {
            if (value == null || value.Length <= length)
                return value;
            return value.Substring(0, length);
        }

        public static string DateTimeToUtcUnderscoreStringWithoutMs(this DateTime dateTime) => DateTimeFunctions.DateTimeToUtcUnderscoreStringWithoutMs(dateTime);
    }
}
