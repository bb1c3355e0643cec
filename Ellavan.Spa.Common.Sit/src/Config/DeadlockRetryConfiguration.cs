/*
 * Immutable, serializable pair of a retry count and a TimeSpan delay; neither value is
 * range-checked.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
    [Serializable]
    internal class DeadlockRetryConfiguration
    {
        public DeadlockRetryConfiguration(int p_count, TimeSpan p_delay)
        {
            count = p_count;
            delay = p_delay;
        }

        public TimeSpan Delay => delay;

        public int Count => count;

        private readonly TimeSpan delay;
        private readonly int count;
    }
}
