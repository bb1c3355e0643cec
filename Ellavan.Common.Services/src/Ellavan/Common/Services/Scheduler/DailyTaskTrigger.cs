/*
 * Decides whether a task is due on a daily grid of run times that starts at RunTimeOfDay and steps
 * by HoursInterval hours. A task is due when its last run is older than the latest grid slot
 * already reached, and on every check after a failed run. Constructor input outside the allowed
 * ranges is replaced by a default, with a trace warning.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.Common.Services.Scheduler
{
    public class DailyTaskTrigger : ITaskTrigger
    {
        public static readonly TimeSpan DefaultRunTimeOfDay = new TimeSpan(22, 0, 0);
        public static readonly TimeSpan MaxRunTimeOfDay = new TimeSpan(23, 59, 59);
        public const int DefaultInterval = 24;
        /// <summary>
        /// Each value divides 24, so the slots fall at the same times every day.
        /// </summary>
        public static readonly int[] ValidIntervals = { 1, 2, 3, 4, 6, 8, 12, 24 };

        private int hoursInterval;
        private TimeSpan runTimeOfDay;

        public DailyTaskTrigger(int hoursInterval, TimeSpan runTimeOfDay)
        {
            HoursInterval = GetValidatedInterval(hoursInterval);
            RunTimeOfDay = GetValidatedRunTime(runTimeOfDay);
        }

        public int HoursInterval
        {
            get { return hoursInterval; }
            protected set { hoursInterval = value; }
        }

        public TimeSpan RunTimeOfDay
        {
            get { return runTimeOfDay; }
            protected set { runTimeOfDay = value; }
        }

        public bool RunRequired(IScheduledTask scheduledTask)
        {
            // FailCompleted keeps the task due on every check until a run ends with another
            // status.
            if (scheduledTask.TaskStatus == TaskStatus.FailCompleted)
                {
                return true;
            }

            return IsRunRequired(RunTimeOfDay, scheduledTask.LastRunTime, HoursInterval);
                }

        private static bool IsRunRequired(TimeSpan runTime, DateTime lastRunTime, int hoursInterval)
            {
            var mockDatetime = DateTime.MinValue;
            // Puts the time of day on the earliest DateTime, which gives a fixed origin slot for
            // the grid to count from.
            var mockRunTime = mockDatetime.Add(runTime);
                lastRunTime = lastRunTime.ToLocalTime();
            return IsLastRunDateMissed(lastRunTime, mockRunTime, DateTime.Now.ToLocalTime(), hoursInterval);
            }

        private static bool IsLastRunDateMissed(DateTime lastRunTime, DateTime runTime, DateTime now, int hoursInterval)
        {
            // Holds the time from the origin slot to now. Example, 22:00 with interval 6: slots
            // are 04:00, 10:00, 16:00 and 22:00; at 13:30 rounding up gives 16:00, which is later
            // than now, so it steps back to 10:00. A last run at 09:00 is then due and one at
            // 11:00 is not; a slot exactly equal to now is kept.
            var lastExpectedRunTime = new TimeSpan(now.Ticks - runTime.Ticks);
            var nextExpectedRunTime =
                        runTime.AddHours(
                            Math.Ceiling(lastExpectedRunTime.TotalHours / hoursInterval)
                                * hoursInterval);

            if (nextExpectedRunTime > now)
            {
                nextExpectedRunTime = nextExpectedRunTime.AddHours(-hoursInterval);
            }

            return lastRunTime < nextExpectedRunTime;
        }

        private static TimeSpan GetValidatedRunTime(TimeSpan taskRunTime)
        {
            // Midnight, negative values and anything from 23:59:59 on fall back to 22:00.
            if (taskRunTime >= MaxRunTimeOfDay || taskRunTime <= new TimeSpan())
            {
                Trace.TraceWarning(
                    $"Trigger DailyTaskTrigger: invalid runTimeOfDay {taskRunTime}, default value {DefaultRunTimeOfDay} is used");
                return DefaultRunTimeOfDay;
            }
            return taskRunTime;
        }

        private static int GetValidatedInterval(int taskHoursInterval)
        {
            if (!ValidIntervals.Contains(taskHoursInterval))
            {
                Trace.TraceWarning(
                    string.Format(
                        "Trigger DailyTaskTrigger: invalid hoursInterval {0}, default value {1} is used",
                        taskHoursInterval,
                        DefaultInterval));
                return DefaultInterval;
            }
            return taskHoursInterval;
        }
    }
}
