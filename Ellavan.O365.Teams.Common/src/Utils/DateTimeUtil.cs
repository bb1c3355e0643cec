/*
 * Formats and parses date-times with fixed custom patterns, always in UTC. Formatting converts to
 * universal time first, and parsing treats the input as UTC and returns a Utc-kind value.
 * DateTimeConverter binds one pattern, so callers can convert in both directions and test a string
 * against it.
 */
using System;
using System.Globalization;

namespace Ellavan.O365.Teams.Common.Utils
{
  public class DateTimeUtil
  {
    /// <summary>
    /// 'T' and 'Z' are copied literally; no offset is parsed, and the value is simply assumed to be
    /// UTC.
    /// </summary>
    public const string ISO_FORMAT = "yyyy-MM-ddTHH:mm:ssZ";
    public const string SESSION_FORMAT = "yyyy_MM_dd_HH_mm_ss";
    public const string SNAPSHOT_FORMAT = "yyyy_MM_dd_HH_mm_ss";
    public const string SIT_SESSION_FORMAT = "yyyy_MM_dd_HH_mm_ss";

    public class DateTimeConverter
    {
      private readonly string _format;

      public DateTimeConverter(string format)
      {
        _format = format;
      }

      public string Convert(DateTime dateTime)
      {
        // Qualified with the outer class because an unqualified Convert would bind to this class's
        // own one-argument overloads.
        return DateTimeUtil.Convert(dateTime, _format);
      }

      public DateTime Convert(string dateTime)
      {
        return DateTimeUtil.Convert(dateTime, _format);
      }

      public bool IsCorrectFormat(string dateTime)
      {
        try
        {
          Convert(dateTime);
        }
        catch (FormatException)
        {
          return false;
        }

        return true;
      }
    }

    /// <summary>
    /// Resets time to minutes. All parts less than minutes are set to zero.
    /// </summary>
    public static DateTime AdjustToMinutes(DateTime dateTime)
    {
      // Example: 10:15:42.500 loses 42 seconds to give 10:15:00.500, then AdjustToSeconds drops
      // the 500 ms to give 10:15:00.000.
      return AdjustToSeconds(dateTime.AddSeconds(-dateTime.Second));
    }

    /// <summary>
    /// Resets time to seconds. Milliseconds are set to zero.
    /// </summary>
    public static DateTime AdjustToSeconds(DateTime dateTime)
    {
      return dateTime.AddMilliseconds(-dateTime.Millisecond);
    }

    // ISO Methods

    public static string ToISO(DateTime dateTime)
    {
      return Convert(dateTime, ISO_FORMAT);
    }

    public static DateTime FromISO(string dateTime)
    {
      return Convert(dateTime, ISO_FORMAT);
    }

    // Private Methods

    private static string Convert(DateTime dateTime, string format)
    {
      // A Local or Unspecified value is shifted as local time, while a Utc value is left as is;
      // ToString uses the current culture, so ':' becomes its time separator.
      return dateTime.ToUniversalTime().ToString(format);
    }

    private static DateTime Convert(string dateTime, string format)
    {
      // AssumeUniversal alone yields a Local-kind result, so ToUniversalTime turns it back into a
      // Utc-kind value with the clock time from the string.
      return DateTime.ParseExact(dateTime, format, null, DateTimeStyles.AssumeUniversal).ToUniversalTime();
    }
  }
}
