/*
 * Debugging aids: a blocking wait for an attached debugger, and wall-clock timing of a delegate.
 */
using System;
using System.Diagnostics;
using System.Threading;

using Ellavan.SQLA.Common.Native;

namespace Ellavan.SQLA.Common.Helpers
{
    public static class DebugHelper
    {
        /// <summary>
        /// Polls once a second with no timeout. It returns only after the native remote-debugger
        /// check or the managed Debugger.IsAttached reports a debugger.
        /// </summary>
        public static void WaitDebugger()
        {
            while (true)
            {
                bool present = false;
                NativeMethods.CheckRemoteDebuggerPresent(Process.GetCurrentProcess().Handle, out present);
                if (!present && !Debugger.IsAttached) 
                {
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }
        }

        public static void PerformWithTimeMeasurement(Action act, out int ms)
        {
            var start = DateTime.UtcNow;
            act();
            var end = DateTime.UtcNow;
            var span = end - start;
            // Convert.ToInt32 rounds to nearest with ties to even, so 12.5 ms becomes 12. Spans
            // beyond int.MaxValue milliseconds throw OverflowException. If act throws, no time is
            // reported.
            ms = Convert.ToInt32(span.TotalMilliseconds);
        }

        public static T PerformWithTimeMeasurement<T>(Func<T> func, out int ms)
        {
            var start = DateTime.UtcNow;
            var result = func();
            var end = DateTime.UtcNow;
            var span = end - start;
            ms = Convert.ToInt32(span.TotalMilliseconds);
            return result;
        }

    }
}
