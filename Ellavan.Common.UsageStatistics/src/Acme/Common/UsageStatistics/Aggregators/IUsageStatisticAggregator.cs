using System.Collections.Generic;

namespace Ellavan.Common.UsageStatistics.Aggregators
{
    /// <summary>
    /// Interface that might be used for organization of aggregation process for some entities
    /// </summary>
    public interface IUsageStatisticAggregator<TInValue, TOutValue>
    {
        /// <summary>
        /// Aggregates measurements for the specified counter
        /// </summary>
        /// <param name="counterName">Usage statistic counter name</param>
        /// <param name="counterValue">Input value for the usage statistic counter</param>
        void Aggregate(string counterName, TInValue counterValue);

        /// <summary>
        /// Gets counters from the aggregator
        /// </summary>
        IEnumerable<KeyValuePair<string, TOutValue>> GetCounters();
    }
}
