/*
 * Groups resource line changes by counter name and reports, for each name, the changed lines split
 * by change kind. Aggregate appends each change to a list under its name, and GetCounters later
 * turns each list into one column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.UsageStatistics.Aggregators
{
    public class OmitsResourceAgregator : IUsageStatisticAggregator<ResourceFilesChangesTracker.LineChange, CounterColumn>
    {
        private readonly Dictionary<string, List<ResourceFilesChangesTracker.LineChange>> _counters =
            new Dictionary<string, List<ResourceFilesChangesTracker.LineChange>>();

        public void Aggregate(string counterName, ResourceFilesChangesTracker.LineChange counterValue)
        {
            if (!_counters.TryGetValue(counterName, out List<ResourceFilesChangesTracker.LineChange> counter))
                _counters.Add(counterName, counter = new List<ResourceFilesChangesTracker.LineChange>());

            counter.Add(counterValue);
        }

        public IEnumerable<KeyValuePair<string, CounterColumn>> GetCounters()
        {
            return _counters
                .Select(c =>
                {
                    var items = new List<KeyValuePair<string, object>>();

                    // Walking the enum's values fixes the order of keys in Items; each key is the
                    // change kind's name.
                    foreach (ResourceFilesChangesTracker.Change changeValue in Enum.GetValues(typeof(ResourceFilesChangesTracker.Change)))
                    {
                        var matchedLines =
                            c
                                .Value
                                .Where(change => change.Change == changeValue)
                                .Select(line => line.Line)
                                .ToArray();

                        // Change kinds with no lines add no entry, so a name whose list holds none
                        // of the enum's values ends with empty Items and is dropped below.
                        if (matchedLines.Length > 0)
                            items.Add(new KeyValuePair<string, object>(changeValue.ToString(), matchedLines));
                    }

                    // All columns share the same Name; only the pair's key tells counters apart.
                    return new KeyValuePair<string, CounterColumn>(c.Key, new CounterColumn
                    {
                        Name = "omits_strings_count",
                        Items = items
                    });
                })
                .Where(c => c.Value.Items.Count() > 0);
        }
    }
}
