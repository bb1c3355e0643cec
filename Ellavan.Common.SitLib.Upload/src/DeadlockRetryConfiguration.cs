/*
 * Immutable settings for retrying after a deadlock: the number of attempts, the delay between them
 * and a FirstErrorOnly flag. The values are stored as given, with no range checks.
 */
using System;

namespace Ellavan.Common.SitLib.Upload
{
    public class DeadlockRetryConfiguration
    {
        private readonly TimeSpan delay;
        private readonly int count;
        private readonly bool firstErrorOnly;

        public DeadlockRetryConfiguration( int count, TimeSpan delay, bool firstErrorOnly )
        {
            this.count = count;
            this.delay = delay;
            this.firstErrorOnly = firstErrorOnly;
        }

        public TimeSpan Delay
        {
            get { return this.delay; }
        }

        public int Count
        {
            get { return this.count; }
        }

        public bool FirstErrorOnly
        {
            get { return this.firstErrorOnly; }
        }
    }
}
