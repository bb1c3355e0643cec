/*
 * Computes one RiskResult per risk name across every site collection in a snapshot. Enumerating
 * opens a reader from the factory, builds experts from it and walks the site collection index.
 * Each site collection's experts are mapped onto calculators shared by risk name, which receive
 * that site's metrics and then each of its permission sets. Calculate runs only after all site
 * collections are read, so nothing is yielded until the whole snapshot has been processed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Calculator;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.IndexReader;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks
{
    internal class SnapshotRiskCalculator : IEnumerable<RiskResult>
    {
        private readonly ICreationPolicy<ISnapshotReader> _readerFactory;

        public SnapshotRiskCalculator(ICreationPolicy<ISnapshotReader> readerFactory)
        {
            _readerFactory = readerFactory ?? throw new ArgumentNullException("readerFactory");
        }

        public IEnumerator<RiskResult> GetEnumerator()
        {
            // Local to each enumeration, so enumerating twice re-reads the snapshot with fresh
            // calculators; keyed by RiskName so a risk found in several site collections
            // accumulates into one calculator.
            Dictionary<string, RiskCalculator> riskCalculators = new Dictionary<string, RiskCalculator>();
            // Because this is an iterator, the reader is created on the first MoveNext and
            // disposed when the loop ends or the enumerator is disposed early.
            using (var snapshotReader = _readerFactory.Create())
            {
                var riskExpertFactory = new SnapshotRiskExpertFactory(snapshotReader);
                var sitesIndexReader = new SiteCollectionIndexReader(snapshotReader, riskExpertFactory.GetCommonExpertsCompositor());
                foreach (var siteCollectionIndex in sitesIndexReader)
                {
                    SiteCollectionMetrics siteCollectionMetrics = siteCollectionIndex.Metrics;
                    // An existing calculator is given the current site collection's expert before
                    // it receives data. ToHashSet runs this mapping eagerly and collapses repeats
                    // when two experts share a risk name.
                    var siteCollectionRiskCalculators = riskExpertFactory.GetSiteCollectionExperts(siteCollectionIndex.SiteCollectionId).Select(x =>
                    {
                        if (riskCalculators.ContainsKey(x.RiskName))
                        {
                            riskCalculators[x.RiskName].SetRiskExpert(x);
                            return riskCalculators[x.RiskName];
                        }
                        else
                        {
                            riskCalculators.Add(x.RiskName, new RiskCalculator(x));
                            return riskCalculators[x.RiskName];
                        }
                    }).ToHashSet();

                    foreach (var riskCalculator in siteCollectionRiskCalculators)
                    {
                        riskCalculator.Add(siteCollectionMetrics);
                    }

                    // Site metrics are added before any permission set of the same site
                    // collection.
                    foreach (var objectsPermissionsSet in siteCollectionIndex.ObjectsPermissionsSets)
                    {
                       foreach (var riskCalculator in siteCollectionRiskCalculators)
                       {
                           riskCalculator.Add(objectsPermissionsSet);
                       }
                    }
                }

                foreach (KeyValuePair<string, RiskCalculator> riskCalculator in riskCalculators)
                {
                    yield return riskCalculator.Value.Calculate();
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
