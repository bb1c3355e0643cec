/*
 * Finds the first date from today, by the local clock, that falls on the given weekday at the
 * given time, then converts it from the source zone to the destination zone. Today counts even if
 * that time has already passed.
 */
using System;

internal static class TransitionDateCalculator
{
    internal static DateTime NextTransitionDate(DayOfWeek dayOfWeek, TimeSpan timeOfDay, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone)
    {
        DateTime now = DateTime.Now;
        var candidate = new DateTime(now.Year, now.Month, now.Day, timeOfDay.Hours, timeOfDay.Minutes, timeOfDay.Seconds);

        while (candidate.DayOfWeek != dayOfWeek)
        {
            candidate = candidate.AddDays(1d);
        }

        return TimeZoneInfo.ConvertTime(candidate, sourceTimeZone, destinationTimeZone);
    }
}
