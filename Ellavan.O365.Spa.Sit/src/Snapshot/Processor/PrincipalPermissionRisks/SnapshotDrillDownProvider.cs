/*
 * Produces drill-down sets from snapshot data, either across every site collection index or for
 * one index chosen by number. For each index, every object permissions set is paired with a
 * DrillDownProvider for each expert of that site collection, and a set is yielded only when the
 * provider reports one. The expert factory and the index reader are both created lazily on first
 * enumeration or Get. Because the reader is built from the expert factory's common experts
 * compositor, the expert factory is always created first.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.DrillDown;
    using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert;
    using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.IndexReader;
    using Ellavan.O365.Spa.Sit.Snapshot.Reader;
    using Ellavan.Spa.Common.ContextProvider;

    /// <summary>
    /// DrillDown sets provider based on the Snapshot data
    /// </summary>
    internal class SnapshotDrillDownProvider :
        IEnumerable<DrillDownSet>,
        IContextProvider<int, IEnumerable<DrillDownSet>>
    {
        private readonly Lazy<SiteCollectionIndexReader> siteCollectionsReader;
        private readonly Lazy<IRiskExpertFactory> riskExpertFactory;

        public SnapshotDrillDownProvider(ISnapshotReader snapshotReader)
        {
            this.riskExpertFactory =
                new Lazy<IRiskExpertFactory>(() => new SnapshotRiskExpertFactory(snapshotReader));

            // Resolving this Value forces riskExpertFactory.Value inside the delegate, so both
            // share the same snapshotReader.
            this.siteCollectionsReader =
                new Lazy<SiteCollectionIndexReader>(
                    () => new SiteCollectionIndexReader(
                        snapshotReader,
                        riskExpertFactory
                        .Value
                        .GetCommonExpertsCompositor()));
        }

        /// <summary>
        /// Enumerates DrillDownsSets of all Collection Indexes
        /// </summary>
        public IEnumerator<DrillDownSet> GetEnumerator()
        {
            // Results are ordered by site collection index, then by object permissions set, then
            // by expert.
            foreach (var siteColletionIndex in this.siteCollectionsReader.Value)
            {
                foreach (var drillDown in this.EnumerateCollectionObjectDrillDownSetsIds(siteColletionIndex))
                {
                    yield return drillDown;
                }
            }
        }

        /// <summary>
        /// Obtains enumeration of DrillDownsSets of given Collection Index 
        /// </summary>
        public IEnumerable<DrillDownSet> Get(int siteCollectionIndex) =>
            this.EnumerateCollectionObjectDrillDownSetsIds(this.siteCollectionsReader.Value.Get(siteCollectionIndex));

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        private IEnumerable<DrillDownSet> EnumerateCollectionObjectDrillDownSetsIds(SiteCollectionIndex indexValue)
        {
            // GetSiteCollectionExperts is called once per index, but Select is deferred. Each pass
            // of the inner loop therefore re-enumerates the experts and builds new
            // DrillDownProvider objects for every object permissions set.
            var drilldownProviders = this.riskExpertFactory
                .Value
                .GetSiteCollectionExperts(indexValue.SiteCollectionId)
                .Select(expert => new DrillDownProvider(expert));

            // An index with no object permissions sets yields nothing; neither does a site
            // collection with no experts.
            foreach (var objectPermissionsSet in indexValue.ObjectsPermissionsSets)
            {
                foreach (DrillDownProvider drillDownProvider in drilldownProviders)
                {
                    // When GetDrillDownIds returns false, nothing is yielded for that pair. For
                    // example, 3 object sets and 2 experts give at most 6 drill-down sets.
                    if (drillDownProvider.GetDrillDownIds(
                        indexValue.SiteCollectionId,
                        objectPermissionsSet,
                        out DrillDownSet drillDowns))
                    {
                        yield return drillDowns;
                    }
                }
            }
        }
    }
}
