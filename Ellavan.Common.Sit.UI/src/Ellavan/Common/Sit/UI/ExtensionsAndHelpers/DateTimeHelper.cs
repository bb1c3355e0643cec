/*
 * Converts DateTime values to and from a millisecond-precision UTC text form with no zone marker,
 * and removes the seconds part of a time.
 */
using System;
using System.Globalization;

namespace Ellavan.Common.Sit.UI.ExtensionsAndHelpers
{
  public static class DateTimeHelper
  {
    public static string DateTimeToIso8601String(DateTime dateTime)
    {
      // Values of Local or Unspecified kind are converted from local time, while Utc values are
      // written unchanged.
      return dateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
    }

    public static bool TryParceIso8601String(string value, out DateTime result)
    {
      string[] formats =
      {
        "yyyy-MM-ddTHH:mm:ss.fff"
      };
      // The text is UTC without a zone marker, so it is read as UTC and ToUniversalTime leaves it
      // unchanged.
      if (DateTime.TryParseExact(value, formats, null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime dateTime))
      {
        result = dateTime.ToUniversalTime();
        return true;
      }

      result = DateTime.MinValue;
      return false;
    }

    public static DateTime DiscardSeconds(this DateTime dateTime)
    {
      // Only whole seconds are subtracted, so fractions remain, for example 10:15:42.250 becomes
      // 10:15:00.250.
      return dateTime - TimeSpan.FromSeconds(dateTime.Second);
    }

    public static DateTime ParseDateTimeFromString(this string dateTimeAttr)
    {
      // The success flag is ignored, so unparsable text gives DateTime.MinValue.
      TryParceIso8601String(dateTimeAttr, out DateTime timestamp);

      return timestamp;
    }
  }
}
