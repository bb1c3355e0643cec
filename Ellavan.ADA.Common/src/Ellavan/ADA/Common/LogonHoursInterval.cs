/*
 * Mutable holder for one interval on one weekday, built by LogonHoursParser and read by
 * LogonHours; a To of 00:00 after a later From marks the end of that day, not its start.
 */
namespace Ellavan.ADA.Common
{
    using System;

    public class LogonHoursInterval
    {
        private DayOfWeek dayOfWeek;

        private TimeSpan start;

        private TimeSpan finish;

        public LogonHoursInterval(DayOfWeek dayOfWeek, TimeSpan from, TimeSpan to)
        {
            this.DayOfWeek = dayOfWeek;
            this.From = from;
            this.To = to;
        }

        public DayOfWeek DayOfWeek
        {
            get { return this.dayOfWeek; }
            set { this.dayOfWeek = value; }
        }

        public TimeSpan From
        {
            get { return this.start; }
            set { this.start = value; }
        }

        public TimeSpan To
        {
            get { return this.finish; }

            set { this.finish = value; }
        }
    }
}
