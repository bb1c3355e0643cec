/*
 * Filters data-classification sources and monitoring plans down to those that match each other.
 * SupportedSources flattens the plans into items and drops every source that no item type's
 * comparer accepts. SupportedMonitoringPlans runs the reverse check: it keeps the items that match
 * some source, then the plans that own such an item, then trims each kept plan's data source items
 * to that set and traces the result. Matching is delegated per item Type to comparers from the
 * injected factory. The static helpers turn sources into page ids and a SQL filter fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.DataClassification.Model;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.AuditCore.Common;


namespace Ellavan.DataClassification.Core
{
    public class DataDiscoverySupportedSourcesReader
    {
        private readonly ILogWriter logWriter;
        private readonly IMonitoringPlanItemEqualityComparerFactory mpItemEqualityComparerFactory;


        public DataDiscoverySupportedSourcesReader(IMonitoringPlanItemEqualityComparerFactory mpItemEqualityComparerFactory, ILogWriter logWriter)
        {
            this.logWriter = logWriter;
            this.mpItemEqualityComparerFactory = mpItemEqualityComparerFactory;
        }


        private IMonitoringPlanItemEqualityComparerFactory MpItemEqualityComparerFactory
            => this.mpItemEqualityComparerFactory;


        private ILogWriter LogWriter => this.logWriter;


        /// <summary>
        /// Mutates and returns the caller's own set; with no plan items, every source fails
        /// IsSupportedSource, so the set ends empty.
        /// </summary>
        public HashSet<DataClassificationObject> SupportedSources(
            HashSet<DataClassificationObject> dataSources, IEnumerable<MonitoringPlan> monitoringPlans)
        {
            IEnumerable<MonitoringPlanItem> plansItems = DataDiscoveryMonitoringPlansUpdater.ConvertTo(monitoringPlans);

            dataSources.RemoveWhere(x => !IsSupportedSource(x, plansItems));

            return dataSources;
        }


        public IEnumerable<MonitoringPlan> SupportedMonitoringPlans(
            IEnumerable<MonitoringPlan> monitoringPlans, IEnumerable<DataClassificationObject> supportedSources)
        {
            HashSet<MonitoringPlan> sourceMonitoringPlans = new HashSet<MonitoringPlan>(monitoringPlans);

            var supportedSourcesItems =
                new HashSet<MonitoringPlanItem>(DataDiscoveryMonitoringPlansUpdater.ConvertTo(sourceMonitoringPlans));

            // Each item is tested alone in a one-element array, so it survives only when some
            // supported source matches it under its own type's comparer.
            supportedSourcesItems.RemoveWhere(x => !supportedSources.Any(y => IsSupportedSource(y, new[] { x })));
            // A plan stays only if some surviving item carries its Id as MonitoringPlanId.
            sourceMonitoringPlans.RemoveWhere(x => !supportedSourcesItems.Any(y => y.MonitoringPlanId.Equals(x.Id)));

            RemoveNotSupportedItems(sourceMonitoringPlans, supportedSourcesItems);

            Trace(sourceMonitoringPlans);

            return sourceMonitoringPlans;
        }


        private void RemoveNotSupportedItems(IEnumerable<MonitoringPlan> monitoringPlans,
                                             HashSet<MonitoringPlanItem> supportedSourcesItems)
        {
            foreach (MonitoringPlan monitoringPlan in monitoringPlans)
            {
                RemoveNotSupportedItems(monitoringPlan, supportedSourcesItems);
            }
        }


        private void RemoveNotSupportedItems(MonitoringPlan monitoringPlan,
                                             HashSet<MonitoringPlanItem> supportedSourcesItems)
        {
            foreach (MonitoringPlanDataSource planDataSource in monitoringPlan.DataSources)
            {
                // Where is deferred, so this filter runs each time Items is enumerated, and it
                // matches by EqualPlanItem rather than by the set's own equality.
                planDataSource.Items =
                    planDataSource.Items.Where(x => supportedSourcesItems.Any(y => EqualPlanItem(x, y)));
            }
        }


        private bool EqualPlanItem(MonitoringPlanItem x, MonitoringPlanItem y)
        {
            return x.MonitoringPlanId.Equals(y.MonitoringPlanId) &&
                   x.Id.Equals(y.Id) &&
                   x.Type.Equals(y.Type) &&
                   x.Value.Equals(y.Value);
        }


        private bool IsSupportedSource(DataClassificationObject dataSource, IEnumerable<MonitoringPlanItem> plansItems)
        {
            // Grouping by Type lets each group go to the comparer the factory returns for that
            // type; the first group that reports a match ends the loop with true.
            foreach (var monitoringPlanItem in plansItems.GroupBy(x => x.Type))
            {
                if (MpItemEqualityComparerFactory.EqualityComparer(monitoringPlanItem.Key)
                                                 .HasSupportedSource(dataSource, monitoringPlanItem))
                {
                    return true;
                }
            }

            return false;
        }


        public static string SupportedSourcesQuery(IEnumerable<DataClassificationObject> supportedSources)
        {
            IEnumerable<int> supportedSourcesIds = ConvertSourcesTo(supportedSources);

            string conjunctionQuery = string.Join("OR", supportedSourcesIds.Select(x => $"@PageId={x}").ToArray());

            return string.IsNullOrEmpty(conjunctionQuery) ? string.Empty : $"AND ({conjunctionQuery})";
        }
        public static IEnumerable<int> ConvertSourcesTo(IEnumerable<DataClassificationObject> supportedSources)
        {
            // The collection initializer appends 0 after the page ids: PageIds 5 and 7 give [5, 7,
            // 0], and no sources give [0].
            return new List<int>(supportedSources.Select(x => x.PageId)) { 0 };
        }


        private void Trace(IEnumerable<MonitoringPlan> monitoringPlans)
        {
            foreach (MonitoringPlan monitoringPlan in monitoringPlans)
            {
                foreach (MonitoringPlanDataSource dataSource in monitoringPlan.DataSources)
                {
                    // The plan name is logged once per data source, before that source's item
                    // Values joined by newlines.
                    LogWriter.TraceInformation("Monitoring plan: {0}", monitoringPlan.Name);

                    LogWriter.TraceInformation("Supported items: {0}",
                                               string.Join(Environment.NewLine,
                                                           dataSource.Items.Select(x => x.Value).ToArray()));
                }
            }
        }
    }
}
