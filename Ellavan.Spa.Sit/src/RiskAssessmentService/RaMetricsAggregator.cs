/*
 * Turns snapshot holders into one risk result set per snapshot key. For each snapshot it opens a
 * reader, rejects a version that differs from the expected one, and reads every site collection.
 * It computes four named risk results for each collection and sums them by name into grand totals.
 * It then sets the maxima of the two flag-based results from the common metrics and stamps every
 * result with the snapshot's time. A snapshot that fails on version, on an incomplete collection
 * or on having no collections is left out of the returned dictionary.
 */
namespace Ellavan.Spa.Sit.RiskAssessmentService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Provider;
    using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
    using Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage;
    using Ellavan.Spa.Sit.Snapshot;
    using Ellavan.Spa.Sit.Snapshot.Entity.Common;
    using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
    using Ellavan.Spa.Sit.Snapshot.Reader;

    internal static class RaMetricsAggregator
    {
        /// <summary>
        /// Only VersionMismatchException and InvalidOperationException are caught, so a snapshot
        /// raising one of them is skipped and the others still get results; any other exception
        /// ends the whole call. The input keys are unique, so the Add never meets a duplicate.
        /// </summary>
        public static IDictionary<SnapshotKey, RiskResultSet> GetItemMetricsDictionaryFromSnapshots(
            IDictionary<SnapshotKey, ISnapshotHolder> snapshots)
        {
            var metricsDictionary = new Dictionary<SnapshotKey, RiskResultSet>();

            foreach (var keyValuePair in snapshots)
            {
                try
                {
                    RiskResultSet metrics = CalculateMetricsFromSnapshot(keyValuePair.Key, keyValuePair.Value);
                    metricsDictionary.Add(keyValuePair.Key, metrics);
                }
                catch (VersionMismatchException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }

            return metricsDictionary;
        }

        private static RiskResultSet CalculateMetricsFromSnapshot(
            SnapshotKey snapshotKey,
            ISnapshotHolder snapshotHolder)
        {
            CommonMetrics commonMetrics;
            // The reader is disposed when the block ends, so every read, including the site
            // collection readers, must happen inside it.
            using (var snapshot = snapshotHolder.GetReader<ISnapshotReader>())
            {
                ICommonSnapshotReader commonSnapshotReader = snapshot.GetCommonSnapshotReader();

                IProvider<Version> versionProvider = commonSnapshotReader.GetVersionProvider();
                // The version is checked before any metrics are read, so a snapshot in another
                // format fails fast with VersionMismatchException.
                CheckSnapshotVersion(versionProvider);

                CommonMetrics commonMetricsNotNull = commonSnapshotReader.GetCommonMetricsProvider().Get();
                commonMetrics = commonMetricsNotNull;
                IEnumerable<SiteCollection> siteCollections = commonSnapshotReader.GetSiteCollectionProvider();

                IDictionary<string, RiskResult> siteCollectionMetrics = CalculateMetricsFromSiteCollections(snapshot, siteCollections);

                // This must run after aggregation, because it overwrites the summed MaxValue of
                // the flag-based results with the site collection count.
                FillEmptyNumbers(commonMetrics, siteCollectionMetrics);

                UpdateCollectionTime(siteCollectionMetrics, snapshotKey.Time);

                return ConvertMetricsToResult(siteCollectionMetrics);
            }
        }

        private static void CheckSnapshotVersion(IProvider<Version> versionProvider)
        {
            Version version = versionProvider.Get();
            // Only an exact match is accepted; any other version, lower or higher, is rejected.
            if (!version.Equals(SnapshotInfo.Version))
            {
                throw new VersionMismatchException(SnapshotInfo.Version, version, "Snapshot version mismatch.");
            }
        }

        private static RiskResultSet ConvertMetricsToResult(IDictionary<string, RiskResult> metrics)
        {
            return new RiskResultSet(metrics.Select(x => x.Value).ToList());
        }

        private static void UpdateCollectionTime(IDictionary<string, RiskResult> metrics, DateTime time)
        {
            // Every result in a snapshot gets the same time, taken from the snapshot key rather
            // than from the metrics.
            foreach (var metric in metrics)
            {
                metric.Value.CollectionTime = time;
            }
        }

        private static IDictionary<string, RiskResult> CalculateMetricsFromSiteCollections(
            ISnapshotReader snapshot,
            IEnumerable<SiteCollection> siteCollections)
        {
            // Keyed by result name, so each name appears once in the totals however many site
            // collections contribute to it.
            IDictionary<string, RiskResult> grandTotals = new Dictionary<string, RiskResult>();

            foreach (SiteCollection siteCollection in siteCollections)
            {
                // A collection whose metrics are not completed throws here, which drops the whole
                // snapshot rather than just that collection.
                var metrics = CalculateMetricsFromSiteCollection(
                    snapshot.GetSiteCollectionSnapshotReader(siteCollection.Id));

                AggregateNumbers(grandTotals, metrics);
            }

            return grandTotals;
        }

        private static void AggregateNumbers(
            IDictionary<string, RiskResult> grandTotals,
            IDictionary<string, RiskResult> metrics)
        {
            foreach (var keyValuePair in metrics)
            {
                RiskResult grandTotal;
                // The first collection to report a name creates its total under that name, and
                // later collections add to it.
                if (!grandTotals.TryGetValue(keyValuePair.Key, out grandTotal))
                {
                    grandTotal = new RiskResult(keyValuePair.Key);
                    grandTotals.Add(grandTotal.Name, grandTotal);
                }

                // Both numbers are plain sums, e.g. Everyone at 2/50 in one collection and 3/70 in
                // another totals 5/120.
                grandTotal.Value += keyValuePair.Value.Value;
                grandTotal.MaxValue += keyValuePair.Value.MaxValue;
            }
        }

        private static IDictionary<string, RiskResult> CalculateMetricsFromSiteCollection(ISiteCollectionSnapshotReader reader)
        {
            var result = new Dictionary<string, RiskResult>();

            SiteCollectionMetrics metrics = reader.GetMetricProvider().Get();
            // Partial metrics would understate the totals, so the snapshot is refused instead.
            if (!metrics.IsCompleted)
            {
                throw new InvalidOperationException("SiteCollection snapshot is not completed.");
            }

            // The four names are distinct, so none of these Add calls collides.
            RiskResult permissionsBreaks = ComputeBreakingInheritance(metrics);
            result.Add(permissionsBreaks.Name, permissionsBreaks);

            RiskResult shareByLink = ComputeShareByLink(metrics);
            result.Add(shareByLink.Name, shareByLink);

            RiskResult anonymousAccess = ComputeAnonymousSharing(metrics);
            result.Add(anonymousAccess.Name, anonymousAccess);

            RiskResult everyoneSharing = ComputeEveryoneSharing(metrics);
            result.Add(everyoneSharing.Name, everyoneSharing);

            return result;
        }

        private static RiskResult ComputeEveryoneSharing(SiteCollectionMetrics metrics)
        {
            var value = new RiskResult("Everyone");
            value.Value = metrics.EveryoneSharedObjectsCount;
            // The maximum is every document and list item, so the ratio reads as the share of
            // objects shared with everyone.
            value.MaxValue = metrics.DocumentsCount + metrics.ListItemsCount;
            return value;
        }

        private static RiskResult ComputeAnonymousSharing(SiteCollectionMetrics metrics)
        {
            var value = new RiskResult("AnonymousAccess");
            // Counts sites allowing anonymous sharing out of all sites in the collection.
            value.Value = metrics.AnonymousSharingSitesCount;
            value.MaxValue = metrics.SitesCount;
            return value;
        }

        private static RiskResult ComputeEmptyGroups(SiteCollectionMetrics metrics)
        {
            int value = 0;
            int maxValue = 0;
            value = metrics.EmptyGroupsCount;
            var groups = metrics.GroupsCount;
            maxValue = groups;
            var result = new RiskResult("EmptyGroups");
            result.Value = value;
            result.MaxValue = maxValue;
            return result;
        }

        private static RiskResult ComputeShareByLink(SiteCollectionMetrics metrics)
        {
            int value = 0;
            // A 0/1 flag per collection; summed across collections it counts how many collections
            // enable sharing by link. MaxValue is not set here but is later replaced by
            // FillClusterSharedWithEveryone.
            value = metrics.ShareByLinkEnabled ? 1 : 0;
            var result = new RiskResult("ShareByLink");
            result.Value = value;
            return result;
        }

        private static RiskResult ComputeBreakingInheritance(SiteCollectionMetrics metrics)
        {
            // Also a 0/1 flag, so the total counts collections with broken inheritance.
            int value = metrics.HasBreakInheritance ? 1 : 0;
            var result = new RiskResult("PermissionsBreaks");
            result.Value = value;
            return result;
        }

        private static void FillEmptyNumbers(CommonMetrics commonMetrics, IDictionary<string, RiskResult> metrics)
        {
            // Each of these throws InvalidOperationException when its key is absent, which happens
            // only when no site collection was read.
            FillClusterSitesCollection(commonMetrics, metrics);
            FillClusterSharedWithEveryone(commonMetrics, metrics);
        }

        private static void FillClusterSitesCollection(
            CommonMetrics commonMetrics,
            IDictionary<string, RiskResult> metricsDictionary)
        {
            // Throws InvalidOperationException when the snapshot has no site collections, because
            // no site collection added this key; the snapshot loop then leaves the snapshot out.
            // The per-collection MaxValue is always 0 here, so the total becomes the site
            // collection count, e.g. 3 of 10 collections with broken inheritance gives 3/10.
            RiskResult riskResult;
            if (!metricsDictionary.TryGetValue("PermissionsBreaks", out riskResult))
                throw new InvalidOperationException("Snapshot contains no site collections.");
            riskResult.MaxValue = commonMetrics.SiteCollectionsCount;
        }

        private static void FillClusterSharedWithEveryone(
            CommonMetrics commonMetrics,
            IDictionary<string, RiskResult> metricsDictionary)
        {
            RiskResult riskResult;
            // This sets the ShareByLink total, not the Everyone one: its max becomes the site
            // collection count, e.g. 4 collections with link sharing out of 10 gives 4/10.
            if (!metricsDictionary.TryGetValue("ShareByLink", out riskResult))
                throw new InvalidOperationException("Snapshot contains no site collections.");
            riskResult.MaxValue = commonMetrics.SiteCollectionsCount;
        }
    }
}
