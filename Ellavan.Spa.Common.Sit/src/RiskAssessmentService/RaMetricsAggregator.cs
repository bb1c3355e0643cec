/*
 * Merges the risk results of all items in one container into a single set, keyed by risk name.
 * Values and maxima are summed, and the latest collection time is kept. For example, if item A has
 * "x" with value 2 and max 5 and item B has "x" with value 3 and max 4, the set gets one "x" with
 * value 5 and max 9.
 */
using System.Collections.Generic;
using System.Linq;

using Ellavan.Common.Compression;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.RiskAssessmentService
{
    internal class RaMetricsAggregator
    {
        public static RiskResultSet GetContainerMetrics(ContainerMetrics containerMetrics)
        {
            Dictionary<string, RiskResult> total = new Dictionary<string, RiskResult>();

            foreach (SerializableKeyValuePair<SnapshotKey, RiskResultSet> itemMetric in containerMetrics.ItemMetrics)
            {
                foreach (RiskResult itemRisk in itemMetric.Value.Risks)
                {
                    RiskResult totalResult;
                    // The first item carrying a name creates the total; later items with that name
                    // add into the same object.
                    if (!total.TryGetValue(itemRisk.Name, out totalResult))
                    {
                        totalResult = new RiskResult(itemRisk.Name);
                        total.Add(itemRisk.Name, totalResult);
                    }

                    totalResult.Value += itemRisk.Value;
                    totalResult.MaxValue += itemRisk.MaxValue;

                    // Because the total starts at DateTime.MinValue, it ends with the latest time
                    // seen among the items.
                    if (totalResult.CollectionTime < itemRisk.CollectionTime)
                        totalResult.CollectionTime = itemRisk.CollectionTime;
                }
            }

            return new RiskResultSet(
                total.Select(kvp => kvp.Value).ToList()
                );
        }
    }
}
