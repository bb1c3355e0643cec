using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Ellavan.CommonAPI.Common
{
  public static  class IsoDateTimeParser
    {
        public enum IsoFormatType
        {
            StandartFormat,
            MillisecondFormat,
            // Names the data-classification callers use (083 Classifier, 077 SitSessionDataReader):
            // Default is the parser's default form; AsSObject reads the SIT status times that the
            // state-in-time services store as "yyyy-MM-ddTHH:mm:ssZ" (DateTimeFunctions.DateTimeToIso8601String).
            AsSObject,
            Default = StandartFormat,
            // 076 RunTimestampRecorder stamps its UTC run time in the plain ISO form (with the Z).
            Basic = AsSObject
        }
        private static readonly string IsoFormat = "yyyy-MM-ddTHH:mm:ssZ";
        private static readonly string IsoFormatWithMilliseconds = IsoFormat + ".fffZ";
        private static readonly string LocalFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Throws ArgumentException carrying the input text when it does not match the chosen
        /// format exactly; null or empty input also throws.
        /// </summary>
        public static DateTime Parse(string dateTime, IsoFormatType type = IsoFormatType.StandartFormat)
        {
            // The invariant culture makes the parse match the text written by ToString.
            if (DateTime.TryParseExact(dateTime, GetFormatString(type), CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
            {
                return result;
            }
            throw new ArgumentException(dateTime);
        }

        /// <summary>
        /// Uses the invariant culture, so the output is the same on every machine.
        /// </summary>
        public static string ToString(DateTime dateTime, IsoFormatType type = IsoFormatType.StandartFormat)
        {
            string formatted = dateTime.ToString(GetFormatString(type), CultureInfo.InvariantCulture);
            return formatted;
        }

        public static string ToLocalFormatString(DateTime dateTime)
        {
            string formatted = dateTime.ToString(IsoFormat, CultureInfo.InvariantCulture);
            return formatted;
        }

        /// <summary>
        /// StandartFormat maps to LocalFormat, AsSObject to IsoFormat; every other value maps to
        /// IsoFormatWithMilliseconds.
        /// </summary>
        private static string GetFormatString(IsoFormatType type)
        {
            if (type == IsoFormatType.StandartFormat)
                return LocalFormat;
            if (type == IsoFormatType.AsSObject)
                return IsoFormat;
            return IsoFormatWithMilliseconds;
        }
    }
}
