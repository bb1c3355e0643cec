using System;

namespace Ellavan.Common.UsageStatistics.Aggregators
{
	#region Using directives

	using System.Collections.Generic;
	using System.Linq;

    #endregion

    /// <summary>
    /// <para>The<see cref="FlagsAggregator"/> collects IDs of active feature flags per server</para>
    /// <para>and aggregates both the current number of active flags per service and a number of servers per every unique flag enabled.</para>
    /// </summary>
    /// 
    /// <example>
    /// <para><b>Example:</b></para>
    /// <para>Let's assume there are three servers in total.</para>
    /// <para>Server 1 and server 2 have flags: "A1" and "A2" enabled at the moment.</para>
    ///
    /// <para>Server 3 has flags: "A2" and "A3" enabled at the moment.</para>
    ///
    /// <para>In this scenario <see cref="GetCounters"/> will return the following information:</para>
    ///
    /// <para><code>
    /// {
    ///     "A1": 2,
    ///     "A2": 3,
    ///     "A3": 1,
    ///     "Servers" : 3,
    /// } 
    /// </code></para>
    /// where key is a flag name and a value calculates the number of servers that have this flag enabled at the moment.
    ///
    /// <para>Key <c>Servers</c> calculates how many servers has been processed so far and is being used for understanding how many servers don't have any flags enabled.</para>
    /// </example>
    [Serializable]
    public class FlagsAggregator : IUsageStatisticAggregator<List<string>, int>
    {
        /// <summary>
        /// Dictionary that stores all feature flags enabled per server (server's ID).
        /// </summary>
        private readonly Dictionary<string, List<string>> _serverFlags = new Dictionary<string, List<string>>();

        /// <summary>
        /// Collection that stores all unique feature flags.
        /// </summary>
        private readonly HashSet<string> _uniqueFlags = new HashSet<string>();

        /// <summary>
        /// Adds feature flags to the aggregator. Feature flags that are already present in the list or dictionary internally are ignored.
        /// </summary>
        /// <param name="serverName"> The server ID.</param>
        /// <param name="activeFlags">A list of feature flags IDs to add.</param>
        public void Aggregate(string serverName, List<string> activeFlags)
        {
            // A repeated server name replaces that server's earlier list instead of merging with
            // it, so each server is counted once with its latest flags.
            _serverFlags[serverName] = activeFlags;

            // Store every flag in a collection with no duplication to keep track of different flags
            activeFlags.ForEach(flag => _uniqueFlags.Add(flag));
        }

        /// <summary>
        /// Returns counters after aggregation stage is completed. It is intended to be called after all the data aggregated and previous measurements are completed and collected.
        /// </summary>
        /// <returns>Dictionary where <c>key</c> is one of the feature flags while <c>value</c> is a number of servers that have this flag enabled.</returns>
        public IEnumerable<KeyValuePair<string, int>> GetCounters()
        {
            // Each flag's count is the number of stored servers whose list contains it, so a flag
            // listed twice on one server still counts that server once.
            var counters = _uniqueFlags
                .Select(flag => new KeyValuePair<string, int>(flag, _serverFlags.Count(p => p.Value.Contains(flag))))
                .ToList();

            // The "Servers" entry is added only when at least one server was aggregated. A flag
            // named "Servers" would produce a second entry with the same key.
            if (_serverFlags.Count > 0)
                counters.Add(new KeyValuePair<string, int>("Servers", _serverFlags.Count));
            
            return counters;
        }
    }
}
