/*
 * Turns stored snapshots into risk result sets, one per snapshot key. For each snapshot it opens a
 * reader and rejects versions other than the current snapshot version. It then sums a
 * break-inheritance result across all site collections and adds the results of a
 * principal-permission risk calculator. Finally it sets the break-inheritance maximum from the
 * common site-collection count and stamps every result with the snapshot time. Snapshots that fail
 * the version check or have no site collections are dropped from the output rather than failing
 * the whole call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage;

namespace Ellavan.O365.Spa.Sit.RiskAssessmentService
{
    internal static class RaMetricsAggregator
    {
        /// <summary>
        /// The result may hold fewer keys than the input. Only VersionMismatchException and
        /// InvalidOperationException are swallowed, so any other exception escapes and aborts the
        /// whole call. Empty input gives an empty dictionary.
        /// </summary>
        public static IDictionary<SnapshotKey, RiskResultSet> GetItemMetricsDictionaryFromSnapshots(
            IDictionary<SnapshotKey, ISnapshotHolder> snapshots)
        {           
            var result = new Dictionary<SnapshotKey, RiskResultSet>();

            foreach (var snapshot in snapshots)
                try
                {
                    var resultSet = GetSessionRiskResult(snapshot.Key, snapshot.Value);
                    result.Add(snapshot.Key, resultSet);
                }
                catch (VersionMismatchException)
                {
                }
                catch (InvalidOperationException)
                {
                }

            return result;
        }

        private static RiskResultSet GetSessionRiskResult(
            SnapshotKey snapshotKey,
            ISnapshotHolder snapshot)
        {
            CommonMetrics commonMetrics;

            // The reader is disposed when the using block ends, after the result set is built. The
            // permission risk calculator obtains its own readers from the same holder through a
            // factory.
            using (ISnapshotReader reader = snapshot.GetReader<ISnapshotReader>())
            {
                ICommonReader commonReader = reader.GetCommonSnapshotReader();

                System.Version snapshotVersion = commonReader.GetVersion();
                // The version is checked before any metric is read, so a mismatched snapshot is
                // never partly processed.
                ThrowIfNotIsCurrentVersion(snapshotVersion);

                commonMetrics = commonReader.GetCommonMetrics();

                var siteCollections = commonReader.GetSiteCollections();

                var siteCollectionsMetrics = GetMetricsDictionaryByScSnapshot(reader, siteCollections);

                GetMetricsRisksFromPrincipalPermissionRiskSnapshot(snapshot, siteCollectionsMetrics);

                // This must run after the site-collection metrics are built, because it indexes
                // the break-inheritance entry by key. With no site collections that entry is
                // missing and InvalidOperationException is thrown, so the snapshot is left out.
                UpdateForGroupMembersBreakInheritance(commonMetrics, siteCollectionsMetrics);

                // This runs last so that the permission risk results get the snapshot time too.
                UpdateMetricsCollectionTime(siteCollectionsMetrics, snapshotKey.Time);

                return GetResultSet(siteCollectionsMetrics);
            }
        }

        private static void ThrowIfNotIsCurrentVersion(System.Version version)
        {
            // System.Version equality compares every component, so 1.2 and 1.2.0 count as
            // different versions.
            if(!version.Equals(Snapshot.SnapshotConstants.Version))
            {
                throw new VersionMismatchException(Snapshot.SnapshotConstants.Version, version, "Local scan only supported.");
            }
        }

        private static RiskResultSet GetResultSet(IDictionary<string, RiskResult> siteCollectionsMetrics)
        {
            return new RiskResultSet(siteCollectionsMetrics.Select(pair => pair.Value).ToList());
        }

        private static void UpdateMetricsCollectionTime(IDictionary<string, RiskResult> siteCollectionsMetrics, DateTime time)
        {
            foreach (var resultPair in siteCollectionsMetrics)
                resultPair.Value.CollectionTime = time;
        }
        private static IDictionary<string, RiskResult> GetMetricsDictionaryByScSnapshot(ISnapshotReader snapshotReader,
            IEnumerable<Snapshot.Entity.Common.SiteCollection> siteCollections)
        {
            Snapshot.Entity.Common.SiteCollection scSnapshotId = null;
            var metricsDictionary = new Dictionary<string, RiskResult>();
            // Each site collection yields a one-entry dictionary that is merged into the running
            // totals by name.
            foreach (var siteCollection in siteCollections)
            {
                scSnapshotId = siteCollection;

                IDictionary<string, RiskResult> siteCollectionMetrics =
                    GetMetricsDictionary(snapshotReader.GetSiteCollectionSnapshotReader(scSnapshotId.Id));
                SumSiteCollectionMetricsToResult(metricsDictionary, siteCollectionMetrics);
            }

            return metricsDictionary;
        }
        /// <summary>
        /// Example: three site collections, two of which break inheritance, give one entry with
        /// Value 2. Its summed MaxValue is later overwritten by
        /// UpdateMaxValueForScBreakInheritance.
        /// </summary>
        private static void SumSiteCollectionMetricsToResult(IDictionary<string, RiskResult> result,
            IDictionary<string, RiskResult> collectionMetrics)
        {
            foreach (var collectionMetricPair in collectionMetrics)
            {
                RiskResult risk;
                if (!result.TryGetValue(collectionMetricPair.Key, out risk))
                {
                    risk = new RiskResult(collectionMetricPair.Key);
                    result.Add(risk.Name, risk);
                }

                risk.Value += collectionMetricPair.Value.Value;
                risk.MaxValue += collectionMetricPair.Value.MaxValue;
            }
        }

        private static IDictionary<string, RiskResult> GetMetricsDictionary(ISiteCollectionReader reader)
        {
            string dictionaryKey;
            var metricsDictionary = new Dictionary<string, RiskResult>();

            // Null metrics leave Value at whatever RiskResult starts with, but the entry is still
            // added, so the key exists whenever at least one site collection was read.
            RiskResult scBreakInheritance = GetResultForScBreakInheritance(reader.GetMetrics());
            dictionaryKey = scBreakInheritance.Name;
            metricsDictionary.Add(dictionaryKey, scBreakInheritance);

            return metricsDictionary;
        }

        private static RiskResult GetResultForScBreakInheritance(SiteCollectionMetrics scMetrics)
        {
            var result = new RiskResult(RaRiskTypeName.ScBreakInheritanceScaled.ToStringUniversal());

            if (scMetrics != null)
                result.Value = scMetrics.HasBreakInheritance ? 1 : 0;

            return result;
        }

        private static void UpdateForGroupMembersBreakInheritance(
            CommonMetrics commonMetrics,
            IDictionary<string, RiskResult> siteCollectionsMetrics)
        {
            UpdateMaxValueForScBreakInheritance(commonMetrics, siteCollectionsMetrics);            
        }

        private static void UpdateMaxValueForScBreakInheritance(CommonMetrics commonMetrics, IDictionary<string, RiskResult> siteCollectionsMetrics)
        {
            RiskResult scBreakInheritance;
            // Every site collection adds this key, so it is missing only when the snapshot listed
            // no site collections.
            if (!siteCollectionsMetrics.TryGetValue(RaRiskTypeName.ScBreakInheritanceScaled.ToStringUniversal(), out scBreakInheritance))
                throw new InvalidOperationException("Snapshot contains no site collections.");
            // This uses the count from the common metrics, not the number of site collections
            // iterated above.
            scBreakInheritance.MaxValue = commonMetrics.SiteCollectionsCount;
        }

        private static void GetMetricsRisksFromPrincipalPermissionRiskSnapshot(
            ISnapshotHolder snapshot,
            IDictionary<string, RiskResult> metricsDictionary)
        {
            string dictionaryKey;
            // The factory lambda lets the calculator obtain readers on the snapshot itself rather
            // than sharing the caller's reader.
            var printReader = new SnapshotRiskCalculator(
                CreationPolicyFactory.Create(() => snapshot.GetReader<ISnapshotReader>()));

            foreach (var riskResult in printReader)
            {
                dictionaryKey = riskResult.Name;
                // This uses Add rather than an indexer, so a result whose name is already present
                // throws ArgumentException, which the caller does not catch.
                metricsDictionary.Add(dictionaryKey, riskResult);
            }
        }
    }
}
