/*
 * Holds a container's session lifetime settings as an immutable value type with value equality. It
 * stores three values and derives a fourth, SnapshotZeroSessionLifeTime, the larger of the two
 * snapshot spans. Equals, GetHashCode and ToString all use the four properties, the derived one
 * included.
 */
using System;
using System.Linq;
using System.Text;

namespace Ellavan.Common.Sit.Configuration
{
    public class ContainerConfiguration
    {
        private readonly int historicalSessionsLifetimeMonths;
        private readonly TimeSpan snapshotHistoricalSessionLifeTime;
        private readonly TimeSpan snapshotDatabaseZeroSessionLifeTime;

        public ContainerConfiguration(int historicalSessionsLifetimeMonths, TimeSpan snapshotHistoricalSessionLifeTime, TimeSpan snapshotDatabaseZeroSessionLifeTime)
        {
            this.historicalSessionsLifetimeMonths = historicalSessionsLifetimeMonths;
            this.snapshotHistoricalSessionLifeTime = snapshotHistoricalSessionLifeTime;
            this.snapshotDatabaseZeroSessionLifeTime = snapshotDatabaseZeroSessionLifeTime;
        }

        public int HistoricalSessionLifetimeMonths => historicalSessionsLifetimeMonths;
        public TimeSpan SnapshotHistoricalSessionLifeTime => snapshotHistoricalSessionLifeTime;
        public TimeSpan SnapshotDatabaseZeroSessionLifeTime => snapshotDatabaseZeroSessionLifeTime;
        /// <summary>
        /// Computed on every read as the larger of the two spans. For example, a historical span of
        /// 30 days and a database span of 90 days give 90 days. If both are equal, that value is
        /// returned.
        /// </summary>
        public TimeSpan SnapshotZeroSessionLifeTime => EnumerableHelper.Create(snapshotHistoricalSessionLifeTime, snapshotDatabaseZeroSessionLifeTime).Max();

        public override bool Equals(object obj)
        {
            // An `as` cast means a null argument or any other type returns false, not an
            // exception.
            var other = obj as ContainerConfiguration;
            if (other == null)
                return false;

            // The derived property follows from the other two, so it never changes the result, but
            // it keeps Equals in step with GetHashCode.
            return this.HistoricalSessionLifetimeMonths == other.HistoricalSessionLifetimeMonths &&
                this.SnapshotHistoricalSessionLifeTime == other.SnapshotHistoricalSessionLifeTime &&
                this.SnapshotDatabaseZeroSessionLifeTime == other.SnapshotDatabaseZeroSessionLifeTime &&
                this.SnapshotZeroSessionLifeTime == other.SnapshotZeroSessionLifeTime;
        }

        public override int GetHashCode()
        {
            // Multiply-by-397-then-XOR folds the four properties in a fixed order. Equal objects
            // have equal fields and so get equal hashes. Integer overflow wraps, because C#
            // defaults to unchecked arithmetic.
            return (((this.HistoricalSessionLifetimeMonths * 397
                   ^ this.SnapshotHistoricalSessionLifeTime.GetHashCode()) * 397
                   ^ this.SnapshotDatabaseZeroSessionLifeTime.GetHashCode()) * 397)
                   ^ this.SnapshotZeroSessionLifeTime.GetHashCode();
        }

        /// <summary>
        /// Appends each property with its label and ends with '}'. The TimeSpan values are written
        /// in their default TimeSpan string form, followed by the literal suffix shown.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder("ContainerConfiguration:")
                .Append(" { ")
                .Append("HistoricalSessionLifeTime = ")
                .Append(HistoricalSessionLifetimeMonths)
                .Append(" month")
                .Append(", ")
                .Append("SnapshotHistoricalSessionLifeTime = ")
                .Append(SnapshotHistoricalSessionLifeTime)
                .Append(" month")
                .Append(", ")
                .Append("SnapshotDatabaseZeroSessionLifeTime = ")
                .Append(SnapshotDatabaseZeroSessionLifeTime)
                .Append(" month")
                .Append(", ")
                .Append("SnapshotZeroSessionLifeTime = ")
                .Append(SnapshotZeroSessionLifeTime)
                .Append(" month")
                .Append('}')
                .ToString();
        }
    }
}
