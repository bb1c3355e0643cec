/*
 * Holds a deadlock retry count and delay as a value with equality. The constructor accepts any
 * count and delay without checks.
 */
using System;

namespace Ellavan.Common.Sit.Database.Configuration
{
    public class DeadlockRetryConfiguration
    {
        private readonly TimeSpan delay;
        private readonly int count;

        public DeadlockRetryConfiguration(int count, TimeSpan delay)
        {
            this.count = count;
            this.delay = delay;
        }

        public TimeSpan Delay => this.delay;

        public int Count => this.count;

        public override bool Equals(object obj)
        {
            DeadlockRetryConfiguration other = obj as DeadlockRetryConfiguration;

            return other != null && this.Delay.Equals(other.Delay) && this.Count == other.Count;
        }

        public override int GetHashCode()
        {
            // Combines as (Delay hash * 397) ^ Count, covering the same two fields that Equals
            // compares.
            return (this.Delay.GetHashCode() * 397) ^ this.Count;
        }
    }
}
