// Part of EllaVanLib, missing from the tree and written from its callers (156 subscription wizard and
// delivery): a schedule (start date and time, repeat rule, last run) and the control that edits it.
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace EllaVanLib.Controls.Scheduler
{
    /// <summary>The repeat rule of a schedule.</summary>
    [XmlInclude(typeof(DayScheduleInfo))]
    public abstract class ScheduleDateInfo
    {
        [XmlIgnore]
        public abstract bool IsValidSchedule { get; }

        /// <summary>The first run of the rule, starting at start, that comes after after.</summary>
        public abstract DateTime NextRun(DateTime start, DateTime after);
    }

    /// <summary>Every Day days.</summary>
    public class DayScheduleInfo : ScheduleDateInfo
    {
        public int Day { get; set; }

        public override bool IsValidSchedule
        {
            get { return Day > 0; }
        }

        public override DateTime NextRun(DateTime start, DateTime after)
        {
            if (start > after)
                return start;
            long periods = (long)Math.Floor((after - start).TotalDays / Day) + 1;
            return start.AddDays(periods * Day);
        }

        public override string ToString()
        {
            return Day == 1 ? "Daily" : string.Format("Every {0} days", Day);
        }
    }

    public static class DateInfoConverter
    {
        /// <summary>The day of date at the time of day of time.</summary>
        public static DateTime UniteDateTime(DateTime date, DateTime time)
        {
            return date.Date + time.TimeOfDay;
        }
    }

    /// <summary>When a subscription runs: from StartDate at StartTime, by ScheduleDateInfo; LastRun is the last delivery.</summary>
    public class ScheduleInfo
    {
        public string Id { get; set; }

        public ScheduleDateInfo ScheduleDateInfo { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime LastRun { get; set; }

        /// <summary>The next run after the last one (the first run while none has been made).</summary>
        public DateTime NextRun()
        {
            DateTime start = DateInfoConverter.UniteDateTime(StartDate, StartTime);
            if (LastRun < start)
                return start;
            return ScheduleDateInfo.NextRun(start, LastRun);
        }

        /// <summary>A run is due: the next run's time has passed.</summary>
        public bool RunLosted()
        {
            return NextRun() <= DateTime.Now;
        }

        public override string ToString()
        {
            return string.Format("{0}, from {1:d} at {2:t}", ScheduleDateInfo, StartDate, StartTime);
        }
    }

    /// <summary>Edits a schedule: a repeat rule (SelectedItem "Daily" with ScheduleDateInfo), a start date and time.</summary>
    public class SchedulerUserControl : UserControl
    {
        private readonly ComboBox items = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 10, Top = 10, Width = 150 };
        private readonly NumericUpDown days = new NumericUpDown { Left = 170, Top = 10, Width = 60, Minimum = 0, Maximum = 365 };
        private readonly DateTimePicker startDate = new DateTimePicker { Left = 10, Top = 45, Width = 150, Format = DateTimePickerFormat.Short };
        private readonly DateTimePicker startTime = new DateTimePicker { Left = 170, Top = 45, Width = 100, Format = DateTimePickerFormat.Time, ShowUpDown = true };

        public SchedulerUserControl()
        {
            items.Items.Add("Daily");
            Controls.Add(items);
            Controls.Add(days);
            Controls.Add(startDate);
            Controls.Add(startTime);
        }

        public ScheduleDateInfo ScheduleDateInfo
        {
            get { return new DayScheduleInfo { Day = (int)days.Value }; }
            set
            {
                DayScheduleInfo day = value as DayScheduleInfo;
                days.Value = day == null ? 0 : Math.Max(0, Math.Min(365, day.Day));
            }
        }

        public string SelectedItem
        {
            get { return (string)items.SelectedItem; }
            set { items.SelectedItem = value; }
        }

        public DateTime StartDate
        {
            get { return startDate.Value.Date; }
            set { startDate.Value = value; }
        }

        public DateTime StartTime
        {
            get { return startTime.Value; }
            set { startTime.Value = value; }
        }
    }
}
