// Part of EllaVan.CommonHelper, missing from the tree and written from its callers (031); the same
// text form as Ellavan.CommonAPI.Common.IsoDateTimeParser (012), whose default form it keeps.
using System;
using System.Globalization;

namespace EllaVan.CommonHelper
{
    /// <summary>
    /// Writes a date as invariant text ("yyyy-MM-dd HH:mm:ss.fff") and reads back only that form.
    /// The kind is not written: callers store UTC and convert after reading.
    /// </summary>
    public static class IsoDateTimeParser
    {
        private const string Format = "yyyy-MM-dd HH:mm:ss.fff";

        public static string ToString(DateTime dateTime)
        {
            return dateTime.ToString(Format, CultureInfo.InvariantCulture);
        }

        /// <summary>Throws ArgumentException carrying the text when it is not in the written form.</summary>
        public static DateTime Parse(string dateTime)
        {
            if (DateTime.TryParseExact(dateTime, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
                return result;
            throw new ArgumentException(dateTime);
        }
    }
}
