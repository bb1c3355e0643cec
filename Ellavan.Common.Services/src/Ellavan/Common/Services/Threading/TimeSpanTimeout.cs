using System;
using System.Threading;

namespace Ellavan.Common.Services.Threading
{
    // Summary:
    //     Specifies a control value that indicates that time-outs should not occur.
    public class TimeSpanTimeout
    {
        /// <summary>
        /// Built from Timeout.Infinite (-1 ms), the value that WaitHandle and Thread APIs read as
        /// "no timeout".
        /// </summary>
        public static readonly TimeSpan InfiniteTimeSpan = new TimeSpan(0, 0, 0, 0, Timeout.Infinite);

        // Summary:
        //     Packages an integer value as a System.TimeSpan object.
        //
        // Parameters:
        //   timeout:
        //     The number of milliseconds until time-out, or System.Threading.Timeout.Infinite
        //     to specify that the time-out never expires.
        //
        // Returns:
        //     A System.TimeSpan that represents milliseconds.
        public static TimeSpan FromMilliseconds(int timeout)
        {
            // -1 is mapped explicitly to the infinite span. Every other value is converted as a
            // plain millisecond count.
            if (timeout == Timeout.Infinite)
            {
                return Timeout.InfiniteTimeSpan;
            }

            return TimeSpan.FromMilliseconds(timeout);
        }
    }
}
