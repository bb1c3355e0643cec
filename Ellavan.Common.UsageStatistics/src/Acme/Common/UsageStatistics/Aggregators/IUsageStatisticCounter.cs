namespace Ellavan.Common.UsageStatistics.Aggregators
{
    /// <summary>
    /// Holds one statistic; each Push feeds a value from which CounterValue is recalculated.
    /// </summary>
    public interface IUsageStatisticCounter<T>
    {
        /// <summary>
        /// Counter's value
        /// </summary>
        T CounterValue { get; }

        /// <summary>
        /// Updates counter's value
        /// </summary>
        /// <param name="value">Value used for calculation of the counter value</param>
        void Push(T value);
    }
}
