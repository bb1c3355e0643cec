using System;

namespace Ellavan.Common.Sit.OperationService.Helper
{
    internal static class DateTimeHelper
    {
        /// <summary>
        /// Minimum intervals.
        /// </summary>
        public const int MinimumInterval = 1;

        /// <summary>
        /// Maximum intervals.
        /// </summary>
        public const int MaximumInterval = Int32.MaxValue;

        /// <summary>
        /// Immediate intervals.
        /// </summary>
        public const int ImmediateInterval = 1;

        /// <summary>
        /// Impossible interval. Operation will be never activated.
        /// </summary>
        public const int ImpossibleInterval = 0;

        /// <summary>
        /// Milliseconds in second.
        /// </summary>
        public const int MillisecondsInSecond = 1000;

        /// <summary>
        /// Calculates next schedule interval to the next start.
        /// </summary>
        /// <param name="from">Time to start calculation from.</param>
        /// <param name="nextScheduleTime">Schedule time of next operation activation.</param>
        /// <param name="period">Operation scheduled period.</param>
        /// <param name="nextScheduleInterval">Schedule time of next operation activation rounded up to seconds.</param>
        /// <returns>Next schedule interval to the next start.</returns>
        public static int GetNextScheduleInterval(this DateTime from, DateTime nextScheduleTime, TimeSpan period,
            out DateTime nextScheduleInterval)
        {
            // We should adjust time, if real time has be chnaged
            // E.g. Date/Time settings were set back or service was stopped.
            if ((nextScheduleTime > from) && ((nextScheduleTime - from).TotalMilliseconds > 1000))
            {
                // Just value was wrong. Will be fixed 
                nextScheduleInterval = nextScheduleTime;
            }
            else if (nextScheduleTime + period > from)
            {
                // The stored time is at most one second ahead, or already past, but within one
                // period. Example: from 12:00:00, next 12:00:00.5, period 1h gives 13:00:00.5.
                nextScheduleInterval = nextScheduleTime + period;
            }
            else
            {
                // Error: We didn't call the operation in its schedule time.
                // Let's choose the latest missed schedule time.
                nextScheduleInterval = nextScheduleTime;

                // Period must be positive for this loop to end. Example: next 10:00, period 1h,
                // from 12:30 steps to 13:00, then back to 12:00.
                while (nextScheduleInterval <= from)
                {
                    nextScheduleInterval = nextScheduleInterval + period;
                }

                // Stepping back one period gives the latest missed time, which is not after from.
                // The resulting interval is therefore clamped to MinimumInterval, so the run
                // happens almost at once.
                nextScheduleInterval = nextScheduleInterval - period;
            }

            return from.GetNextInterval(nextScheduleInterval);
        }

        /// <summary>
        /// Allows you to calculate new retry interval from delta.
        /// </summary>
        public static int GetNextRetryInterval(this DateTime from, DateTime current, TimeSpan delta,
            out DateTime nextScheduleInterval)
        {
            // The retry time is measured from current, while the returned interval is measured
            // from from.
            nextScheduleInterval = current + delta;
            return from.GetNextInterval(nextScheduleInterval);
        }

        /// <summary>
        /// Allows you to calculate interval from given date and time to desired date and time in milliseconds.
        /// </summary>
        /// <param name="from">Time from.</param>
        /// <param name="to">TIme to.</param>
        /// <returns>Interval between desired time in milliseconds.</returns>
        public static int GetNextInterval(this DateTime from, DateTime to)
        {
            // The difference is rounded to whole seconds using Math.Round's default to-even mode.
            // Examples: 2.4 s gives 2000 ms, and 2.5 s gives 2000 ms.
            var timer = Math.Round((to - from).TotalSeconds) * MillisecondsInSecond;

            // A zero or negative difference becomes 1 ms, so a past target fires almost at once
            // and never yields zero.
            if (timer < MinimumInterval)
            {
                timer = MinimumInterval;
            }

            // Caps at int.MaxValue so the cast below cannot overflow.
            if (timer > MaximumInterval)
            {
                timer = MaximumInterval;
            }

            return (int) timer;
        }

        /// <summary>
        /// Allows you to multiply <see cref="TimeSpan"/> values by factor.
        /// </summary>
        /// <param name="time">Value to multiply.</param>
        /// <param name="value">Factor value.</param>
        /// <returns>Multiplied <see cref="TimeSpan"/> values.</returns>
        public static TimeSpan Multiply(this TimeSpan time, int value)
        {
            var valueWhereMultiply = time.TotalMilliseconds;
            var valueToMultiply = value;

            // The multiplication is done in double milliseconds. Example: 2 s times 3 gives 6000
            // ms. A negative factor gives a negative span.
            return TimeSpan.FromMilliseconds(valueWhereMultiply*valueToMultiply);
        }

        /// <summary>
        /// Allows you to scale by number of steps.
        /// </summary>
        /// <param name="time">Value to scale.</param>
        /// <param name="mul">Value of multiplier.</param>
        /// <param name="dev">Value of divisor.</param>
        /// <param name="steps">Number of steps to iterate.</param>
        /// <returns>Scaled value.</returns>
        public static TimeSpan Scale(this TimeSpan time, int mul, int dev, int steps)
        {
            var value = time.TotalMilliseconds;
            for (var step = 0; step < steps; step++)
            {
                // The arithmetic is double, so there is no integer truncation. Example: 1000 ms
                // with mul 3, dev 2 and 2 steps gives 1500, then 2250. A zero dev gives a
                // non-finite value, which TimeSpan.FromMilliseconds rejects.
                value = (value*mul)/dev;
            }

            return TimeSpan.FromMilliseconds(value);
        }
    }
}
