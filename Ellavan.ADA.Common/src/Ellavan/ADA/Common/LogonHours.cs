/*
 * Holds weekly logon intervals in permitted and denied lists and renders the permitted ones as
 * text. The public ToString overloads return a fixed resource string when either list is empty.
 * Otherwise they build two offset-only time zones and call the private formatter, which shifts
 * each permitted interval, splits pieces that cross midnight, merges touching pieces per day and
 * writes the days starting from the culture's first day of week. LogonHoursParser fills both
 * lists.
 */
namespace Ellavan.ADA.Common
{
    using Ellavan.Common.Services;
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    public class LogonHours
    {
        /// <summary>
        /// Returned when Denied is empty, and by LogonHoursParser.ParseAnyToString for null or
        /// empty input; both fields are public and writable, so assigning them changes later
        /// results.
        /// </summary>
        public static string LogonPermittedAnytimeValue = Ellavan
            .ADA.Common.Properties.Resources.STR_LOGON_PERMITTED_ANYTIME;
        /// <summary>
        /// Returned when Permitted is empty; that check runs first, so an instance with both lists
        /// empty yields this value.
        /// </summary>
        public static string LogonDeniedAnytimeValue = Ellavan.ADA.Common.Properties.Resources
            .STR_LOGON_DENIED_ANYTIME;

        private readonly Collection<LogonHoursInterval> permitted =
            new Collection<LogonHoursInterval>();

        private readonly Collection<LogonHoursInterval> denied =
            new Collection<LogonHoursInterval>();

        public Collection<LogonHoursInterval> Permitted
        {
            get { return this.permitted; }
        }

        public Collection<LogonHoursInterval> Denied
        {
            get { return this.denied; }
        }

        /// <summary>
        /// Formats Permitted only; Denied is not read. Ends are printed from their Hours component
        /// alone, so minutes produced by a shift are dropped from the text.
        /// </summary>
        private string ToString(TimeZoneInfo oldTimeZoneInfo, TimeZoneInfo newTimeZoneInfo, CultureInfo cultureInfo, bool includeTimeZoneName)
        {
            // A To of 00:00 marks the end of the day, so its end day is the next one, with
            // Saturday wrapping to Sunday. If NextTransitionDate yields Monday 22:00 and Tuesday
            // 00:00, the days differ and only Monday 22:00–00:00 is kept, because the Tuesday
            // piece would be empty; SelectMany flattens the resulting arrays.
            var times =
                (
                    from interval in this.Permitted
                    let startDateTime = TransitionDateCalculator.NextTransitionDate(interval.DayOfWeek, interval.From, oldTimeZoneInfo, newTimeZoneInfo)
                    let finalTime = interval.To
                    let endDayOfWeek = (finalTime.Hours == 0 ? ((int)interval.DayOfWeek + 1) % 7 : (int)interval.DayOfWeek)
                    let endDateTime = TransitionDateCalculator.NextTransitionDate((DayOfWeek)endDayOfWeek, interval.To, oldTimeZoneInfo, newTimeZoneInfo)
                    select
                    startDateTime.DayOfWeek != endDateTime.DayOfWeek
                        ? new[]
                              {
                                        // this means that time interval is not all in one day so it is split in two parts
                                        new LogonHoursInterval(
                                            startDateTime.DayOfWeek,
                                            new TimeSpan(startDateTime.Hour, startDateTime.Minute, 0),
                                            new TimeSpan(0, 0, 0)),
                                    }.Concat(endDateTime.Hour > 0 ? new[]
                                                            {
                                                                // interval is partial then
                                                                new LogonHoursInterval(
                                                                endDateTime.DayOfWeek,
                                                                new TimeSpan(0, 0, 0),
                                                                new TimeSpan(endDateTime.Hour, endDateTime.Minute, 0)), 
                                                            } : new LogonHoursInterval[0])
                        : new[] { new LogonHoursInterval(
                            startDateTime.DayOfWeek,
                            new TimeSpan(startDateTime.Hour, startDateTime.Minute, 0),
                            new TimeSpan(endDateTime.Hour, endDateTime.Minute, 0)), }
                ).SelectMany(intervalss => intervalss);

            // Holds copies, so extending To during merging never changes the intervals in
            // Permitted.
            System.Collections.Generic.List<LogonHoursInterval> mergedIntervals = new System.Collections.Generic.List<LogonHoursInterval>();
            // Day groups are sorted by Mathematics.Module of each day's offset from the culture's
            // FirstDayOfWeek and 7; the later GroupBy keeps this order because it follows first
            // appearance.
            foreach (var group in times.GroupBy(time => time.DayOfWeek).OrderBy(grouping => Mathematics.Module((int)grouping.Key - (int)cultureInfo.DateTimeFormat.FirstDayOfWeek, 7)))
            {
                // Reset for each day, so merging never joins pieces from different days.
                LogonHoursInterval firstInterval = null;
                foreach (var intervalNext in group.OrderBy(
                        interval => interval.From.Hours))
                {
                    if (firstInterval == null)
                    {
                        firstInterval = new LogonHoursInterval(intervalNext.DayOfWeek, intervalNext.From, intervalNext.To);
                        mergedIntervals.Add(firstInterval);
                    }
                    else
                    {
                        // Touching pieces merge, so 08:00–12:00 then 12:00–17:00 becomes
                        // 08:00–17:00; a gap or an overlap starts a new interval.
                        if (firstInterval.To == intervalNext.From)
                        {
                            firstInterval.To = intervalNext.To;
                        }
                        else
                        {
                            firstInterval = new LogonHoursInterval(intervalNext.DayOfWeek, intervalNext.From, intervalNext.To);
                            mergedIntervals.Add(firstInterval);
                        }
                    }
                }
            }

            // Produces a single leading '[', '><' between days and ']' after each day, e.g.
            // '[Monday: 08:00 until 17:00]><Tuesday: 09:00 until 12:00]' under a 24-hour pattern;
            // days appear as DayOfWeek enum names.
            StringBuilder stringBuilder = new StringBuilder("[");
            bool first = true;
            foreach (var intervalGrouping in mergedIntervals.GroupBy(interval => interval.DayOfWeek))
            {
                if (!first)
                    stringBuilder.Append("><");
                first = false;
                stringBuilder.Append(intervalGrouping.Key + ": ");
                // Each end becomes today's midnight plus its hours, so a To of 00:00 prints as
                // midnight.
                stringBuilder.Append(string.Join(" And ", intervalGrouping
                               .Select(interval =>
                                   DateTime.Now.Date.AddHours(interval.From.Hours).ToString(cultureInfo.DateTimeFormat.ShortTimePattern)
                                   + " until "
                                   + DateTime.Now.Date.AddHours(interval.To.Hours).ToString(cultureInfo.DateTimeFormat.ShortTimePattern)).ToArray()));
                stringBuilder.Append("]");
            }

            if (includeTimeZoneName)
            {
                // The name depends on whether the current moment falls in daylight time in
                // newTimeZoneInfo; ToCustomTimeZoneString passes false, so its output carries no
                // name.
                var timeZoneName = newTimeZoneInfo.IsDaylightSavingTime(DateTime.Now)
                                       ? newTimeZoneInfo.DaylightName
                                       : newTimeZoneInfo.StandardName;
                stringBuilder.Append(" (" + timeZoneName + ")");
            }

            return stringBuilder.ToString();
        }

        private string ToCustomTimeZoneString(TimeZoneInfo oldTimeZoneInfo, CultureInfo cultureInfo)
        {
            // FindSystemTimeZoneById throws if no zone with this id exists. Both zones built here
            // carry only a base offset and no adjustment rules, so intervals are read as UTC and
            // moved by the given zone's fixed base offset, without daylight saving.
            TimeZoneInfo utcTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("UTC");
            TimeZoneInfo utcTimeZoneInfoNeedsModification =
                TimeZoneInfo.CreateCustomTimeZone("CustomUTC", utcTimeZoneInfo.BaseUtcOffset,
                                                  "CustomUTC", "CustomUTC");
            TimeZoneInfo newCustomTimeZoneInfo =
                TimeZoneInfo.CreateCustomTimeZone("CustomTimezone", oldTimeZoneInfo.BaseUtcOffset,
                                                  "CustomTimezone", "CustomTimezone");

            return ToString(utcTimeZoneInfoNeedsModification, newCustomTimeZoneInfo, cultureInfo, false);
        }

        public string ToString(TimeZoneInfo info)
        {
            return this.ToString(info, CultureInfo.CurrentCulture);
        }

        public string ToString(TimeZoneInfo info, CultureInfo cultureInfo)
        {
            if (!this.Permitted.Any())
                return LogonDeniedAnytimeValue;

            if (!this.Denied.Any())
                return LogonPermittedAnytimeValue;

            return ToCustomTimeZoneString(info, cultureInfo);
        }

        public override string ToString()
        {
            return ToString(TimeZoneInfo.Local, CultureInfo.CurrentCulture);
        }
    }
}
