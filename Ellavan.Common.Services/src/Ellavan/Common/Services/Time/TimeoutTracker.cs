/*
 * Counts down a fixed millisecond budget with a Stopwatch that accumulates only while running, so
 * spans between Pause and Start are not counted. The remaining time is the budget minus elapsed
 * time, floored at zero, and it is expired once that reaches zero.
 */
using System;
using System.Diagnostics;

namespace Ellavan.Common.Services.Time
{
    public class TimeoutTracker
    {
        private readonly int _initialTimeoutInMs;
        private readonly int _maxTimeoutInMs;
        private readonly Stopwatch _operationTimer = new Stopwatch();

        public TimeoutTracker(int timeoutMilliseconds)
        {
            // Zero or negative budgets are rejected.
            if (timeoutMilliseconds <= 0)
            {
                throw new ArgumentOutOfRangeException("Should be positive integer");
            }

            _initialTimeoutInMs = timeoutMilliseconds;
            _maxTimeoutInMs = timeoutMilliseconds;
        }

        public int RemainingMilliseconds
        {
            get
            {
                int remainingMilliseconds =
                    _maxTimeoutInMs - (int) _operationTimer.Elapsed.TotalMilliseconds;

                int timeout = remainingMilliseconds;

                // Example with a 5000 ms budget: 1200 ms elapsed leaves 3800; 5200 ms elapsed
                // gives -200, reported as 0.
                if (timeout <= 0 || timeout > _initialTimeoutInMs)
                {
                    timeout = 0;
                }

                return timeout;
            }
        }

        public bool IsExpired => RemainingMilliseconds == 0;


        /// <summary>
        /// Start resumes without resetting the elapsed time; before the first Start the full budget
        /// remains.
        /// </summary>
        public void Start()
        {
            _operationTimer.Start();
        }

        public void Pause()
        {
            _operationTimer.Stop();
        }
    }
}
