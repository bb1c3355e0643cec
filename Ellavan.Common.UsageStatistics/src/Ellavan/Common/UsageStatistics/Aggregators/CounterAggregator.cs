#region Using directives

using System.Collections.Generic;
using System.Linq;

#endregion
using System;

namespace Ellavan.Common.UsageStatistics.Aggregators
{
	/// <summary>
	/// Aggregates values into named counters.
	/// </summary>
    [Serializable]
    public class CounterAggregator<TCounter, TValue> : IUsageStatisticAggregator<TValue, TValue>
        where TCounter : IUsageStatisticCounter<TValue>, new()
    {
        private Dictionary<string, IUsageStatisticCounter<TValue>> _counters = new Dictionary<string, IUsageStatisticCounter<TValue>>();

		/// <summary>
		/// Aggregates the specified counter name.
		/// </summary>
		/// <param name="counterName">Name of the counter.</param>
		/// <param name="counterValue">Value of the counter.</param>
		public void Aggregate(string counterName, TValue counterValue)
		{
			// A counter is created on the first value for a name and reused for every later value
			// with that name.
			if (!_counters.TryGetValue(counterName, out IUsageStatisticCounter<TValue> counter))
				_counters[counterName] = counter = new TCounter();

			counter.Push(counterValue);
		}

	    /// <summary>
	    /// Gets the counters.
	    /// </summary>
	    /// <returns></returns>
	    public IEnumerable<KeyValuePair<string, TValue>> GetCounters()
	    {
	        // The sequence is lazy, so each enumeration reads the counters' values at that moment.
	        return _counters.Select(c => new KeyValuePair<string, TValue>(c.Key, c.Value.CounterValue));
	    }
	}
}
