using System;
using System.Globalization;

namespace Ellavan.O365.SharePoint.Interfaces
{
  internal static class DateTimeUtils
  {
    /// <summary>
    /// Parses date and time string in ISO representation.
    /// </summary>
    public static DateTime ParseFromIsoFormat(string source)
    {
      // RoundtripKind keeps the offset or 'Z' marker, so UTC timestamps come back as
      // DateTimeKind.Utc rather than being shifted to local time.
      return DateTime.Parse(source, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }

    /// <summary>
    /// Drops the millisecond part only, e.g. 10:15:30.750 becomes 10:15:30.000; ticks below one
    /// millisecond are not removed.
    /// </summary>
    public static DateTime RoundUpToSeconds(DateTime dateTime)
    {
      return dateTime - TimeSpan.FromMilliseconds(dateTime.Millisecond);
    }
  }
}
