using System;
using System.Diagnostics;

namespace Ellavan.Common.AzureApiHelper
{
    public class TimeoutTracker
    {
        private readonly int _originalTimeoutMilliseconds;
        private readonly int _requestedTimeoutMilliseconds;

        private readonly Stopwatch _stopwatch = new Stopwatch();

        public TimeoutTracker(int timeoutMilliseconds)
        {
            if (timeoutMilliseconds <= 0)
                throw new ArgumentOutOfRangeException(@"timeoutMilliseconds");

            _originalTimeoutMilliseconds = timeoutMilliseconds;
            _requestedTimeoutMilliseconds = timeoutMilliseconds;
        }

        /// <summary>
        ///   Total number of milliseconds until the timeout expires.
        ///   The value is reduced every time the timeout tracker is paused.
        /// </summary>
        public int RemainingMilliseconds
        {
            get
            {
                var timeout = _requestedTimeoutMilliseconds - (int) _stopwatch.Elapsed.TotalMilliseconds;
                if (timeout <= 0 || timeout > _originalTimeoutMilliseconds)
                    timeout = 0;

                return timeout;
            }
        }

        /// <summary>
        ///   Indicates if the total number of specified milliseconds has expired.
        /// </summary>
        public bool IsExpired => RemainingMilliseconds == 0;

        /// <summary>
        ///   Starts the timeout tracker.
        /// </summary>
        public void Start()
        {
            _stopwatch.Start();
        }

        /// <summary>
        ///   Pauses the timeout tracker.
        /// </summary>
        public void Pause()
        {
            _stopwatch.Stop();
        }
    }
}
