/*
 * Turns keys into folder-name strings and back. Container keys use their Guid text, and session
 * keys use a UTC timestamp with minute precision in the form "yyyyMMddHHmm". It can also make sure
 * a folder exists, and it reports any failure to do so as DirectoryNotFoundException.
 */
using System;
using System.Globalization;
using System.IO;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Sessions.ContainerSessions;

namespace Ellavan.Common.Sit.Sessions
{
    internal class SessionHelper
    {
        private static readonly DateTimeStyles dateTimeStyles = DateTimeStyles.AssumeUniversal;
        private static readonly IFormatProvider invariantCulture = CultureInfo.InvariantCulture.DateTimeFormat;

        /// <summary>
        /// Twelve is the length of "yyyyMMddHHmm": 4 digits for the year and 2 each for month, day,
        /// hour and minute.
        /// </summary>
        public static int DateTimeLength => 12;

        public static string ConvertContainerKeyToString(ContainerKey containerKey)
        {
            return containerKey.Id.ToString();
        }

        public static bool TryConvertStringToContainerKey(string str, out ContainerKey containerKey)
        {
            var guid = Guid.Empty;
            try
            {
                // A Guid that cannot be parsed raises FormatException, which is turned into a
                // false result with a null key. Other exceptions are not caught here.
                guid = new Guid(str);
                containerKey = new ContainerKey(guid);
                return true;
            }
            catch (FormatException)
            {
                containerKey = null;
                return false;
            }
        }

        public static string ConvertSessionKeyToName(SessionKey key)
        {
            return ConvertDateTimeToName(key.CreationTime);
        }

        public static bool TryConvertToSessionKey(string strKey, out SessionKey key)
        {
            if (TryConvertToDateTime(strKey, out var dateTime))
            {
                // With AssumeUniversal the parsed value comes back as local time, so it is
                // converted back to UTC. A name ending in "1430" becomes 14:30 UTC.
                dateTime = dateTime.ToUniversalTime();
                key = new SessionKey(dateTime);
                return true;
            }

            key = null;
            return false;
        }

        public static bool TryConvertToDateTime(string strKey, out DateTime dateTime)
        {
            // The format must match exactly, in the invariant culture. Names made by
            // ConvertDateTimeToName drop seconds, so a round trip loses everything below the
            // minute.
            return DateTime.TryParseExact(strKey, "yyyyMMddHHmm", getInvariantCulture(), getDateTimeStyles(),
                out dateTime);
        }

        public static string ConvertDateTimeToName(DateTime dateTime)
        {
            // The value is converted to UTC first, so a Local 14:30 at UTC+2 produces a name
            // ending in "1230". An Unspecified Kind is treated as local.
            return dateTime.ToUniversalTime().ToString("yyyyMMddHHmm", getInvariantCulture());
        }

        public static void ThrowIfPathNotAvailable(string path)
        {
            try
            {
                var directoryInfo = new DirectoryInfo(path);
                // A missing folder is created. An existing one is left as it is.
                if (!directoryInfo.Exists)
                    Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                // Any failure is rethrown with the path and the inner message. The original
                // exception is not attached as the inner exception.
                throw new DirectoryNotFoundException(
                    "Could not create directory='" + path + "'." + Environment.NewLine +
                    e.Message);
            }
        }

        private static DateTimeStyles getDateTimeStyles()
        {
            return dateTimeStyles;
        }

        private static IFormatProvider getInvariantCulture()
        {
            return invariantCulture;
        }
    }
}
