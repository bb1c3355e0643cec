using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;

namespace Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage
{
    // The lost step of UpdateRiskAssessmentTime, written from its call and the helpers beside it.
    internal partial class ContainerMetricsStorage
    {
        /// <summary>
        /// Drops the stored results of items that no longer exist, replaces the stored result of
        /// each item assessed anew (matched by ItemId) with the new one, and, when anything
        /// changed, stamps the record with the time and marks it pending upload.
        /// </summary>
        private bool RemoveDeletedItems(ContainerMetrics containerMetrics,
                                        IDictionary<SnapshotKey, RiskResultSet> updateResults,
                                        ICollection<string> existingItems)
        {
            IDictionary<SnapshotKey, RiskResultSet> itemsMetrics = GetItemsMetricsForContainer(containerMetrics);
            bool modified = IsMarkedItemDeleted(itemsMetrics, existingItems);
            if (updateResults.Count > 0)
            {
                AddUpdatedAVResults(updateResults, GetDeletedTodoItems(updateResults, containerMetrics), itemsMetrics);
                modified = true;
            }
            if (modified)
            {
                containerMetrics.ItemMetrics = FromDictionaryToList(itemsMetrics);
                containerMetrics.CollectionTime = DateTime.UtcNow;
                SetEmptyUploadState(containerMetrics);
            }
            return modified;
        }
    }
}
