/*
 * Makes a task due once more than a fixed span has passed since its last run.
 */
using System;

namespace Ellavan.Common.Services.Scheduler
{
    public class IntervalTaskTrigger : ITaskTrigger
    {
        private TimeSpan interval;

        public IntervalTaskTrigger(TimeSpan interval)
        {
            Interval = interval;
        }

        public TimeSpan Interval
        {
            get
            {
                return interval;
            }
            protected set
            {
                interval = value;
            }
        }

        public bool RunRequired(IScheduledTask scheduledTask)
        {
            return RunRequired(scheduledTask.LastRunTime);
        }

        public bool RunRequired(DateTime lastRunTime)
        {
            // Both times are compared in UTC. A span exactly equal to Interval is not yet due, and
            // a task that has never run (MinValue) gives a very large span.
            TimeSpan diff = DateTime.UtcNow - lastRunTime.ToUniversalTime();

            return diff > Interval;
        }
    }
}
