/*
 * Extension helpers that format a session time as an attribute string, compare times to the
 * second, and map SessionState and UISessionState one to one for None, NotUploaded, RunInProgress
 * and Completed, throwing ArgumentOutOfRangeException for any other value.
 */
using System;
using Ellavan.Common.Sit.UI.SessionsState;

namespace Ellavan.Common.Sit.UI.ExtensionsAndHelpers
{
  public static class Extensions
  {
    public static string ToStringAttributeValue(this DateTime dateTime)
    {
      // The time is made local, its seconds are removed, and DateTimeToIso8601String converts it
      // back to UTC, so the text always shows ":00" seconds but keeps any milliseconds.
      return DateTimeHelper.DateTimeToIso8601String(DateTimeHelper.DiscardSeconds(dateTime.ToLocalTime()));
    }

    public static bool EqualsUpToSeconds(this DateTime dt1, DateTime dt2)
    {
      // Only the calendar and clock fields are compared, so Kind and fractions of a second are
      // ignored, for example 10:15:42.100 equals 10:15:42.900.
      return dt1.Year == dt2.Year &&
             dt1.Month == dt2.Month &&
             dt1.Day == dt2.Day &&
             dt1.Hour == dt2.Hour &&
             dt1.Minute == dt2.Minute &&
             dt1.Second == dt2.Second;
    }

    public static UISessionState ConvertToUISessionState(this SessionState state)
    {
      switch (state)
      {
        case SessionState.None:
          return UISessionState.None;
        case SessionState.NotUploaded:
          return UISessionState.NotUploaded;
        case SessionState.RunInProgress:
          return UISessionState.RunInProgress;
        case SessionState.Completed:
          return UISessionState.Completed;
        default:
          throw new ArgumentOutOfRangeException(nameof(state), state, "Unknown session state");
      }
    }

    public static SessionState ConvertToSessionState(this UISessionState state)
    {
      switch (state)
      {
        case UISessionState.None:
          return SessionState.None;
        case UISessionState.NotUploaded:
          return SessionState.NotUploaded;
        case UISessionState.RunInProgress:
          return SessionState.RunInProgress;
        case UISessionState.Completed:
          return SessionState.Completed;
        default:
          throw new ArgumentOutOfRangeException(nameof(state), state, "Unknown session state");
      }      
    }
  }
}
