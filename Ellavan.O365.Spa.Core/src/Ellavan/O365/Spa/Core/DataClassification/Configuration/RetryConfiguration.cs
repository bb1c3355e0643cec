/*
 * Holds retry settings with defaults of 10 retries, a 10-second delay and a delay multiplier of 1,
 * with no logic of its own.
 */
using System;

namespace Ellavan.O365.Spa.Core.DataClassification.Configuration
{
    public class RetryConfiguration
    {
        private int _retryCount = 10;
        private TimeSpan _delay = TimeSpan.FromSeconds(10);
        private int _delayMultiplier = 1;

        public int Count
        {
            get => _retryCount;
            set => _retryCount = value;
        }

        /// <summary>
        /// Despite its name this is a TimeSpan, not a count of seconds.
        /// </summary>
        public TimeSpan DelaySeconds
        {
            get => _delay;
            set => _delay = value;
        }

        public int DelayMultiplier
        {
            get => _delayMultiplier;
            set => _delayMultiplier = value;
        }
    }
}
