/*
 * Aggregates per-site-collection metrics by sending each SpoObject to four injected calculators:
 * three object-type counters and one break-inheritance calculator. Callers feed objects through
 * Put, singly or as a sequence. They then call Calculate, which reads each calculator's
 * accumulated result and packs the three counts and the flag into a SiteCollectionMetrics. Which
 * objects each counter accepts is decided inside the injected calculators.
 */
using System;
using Ellavan.O365.Spa.Sit.MetricCalculator.BreakInheritance;
using Ellavan.O365.Spa.Sit.MetricCalculator.ObjectTypeCount;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.MetricCalculator.SiteCollectionMetric
{
    internal class SiteCollectionMetricCalculator : ISiteCollectionMetricCalculator
    {
        private readonly IObjectTypeCountCalculator mGroupsCountCalculator;
        private readonly IObjectTypeCountCalculator mListCountCalculator;
        private readonly IObjectTypeCountCalculator mListItemCountCalculator;

        private readonly IBreakInheritanceSiteCollectionCalculator mBreakInheritanceSiteCollectionCalculator;

        /// <summary>
        /// All four dependencies are required, and a null throws ArgumentNullException. The three
        /// counters share one interface, so only the argument order decides which count lands in
        /// which SiteCollectionMetrics slot.
        /// </summary>
        public SiteCollectionMetricCalculator(
            IObjectTypeCountCalculator groupsCountCalculator,
            IObjectTypeCountCalculator listCountCalculator,
            IObjectTypeCountCalculator listItemCountCalculator,
            IBreakInheritanceSiteCollectionCalculator breakInheritanceSiteCollectionCalculator)
        {
            mGroupsCountCalculator = groupsCountCalculator ?? throw new ArgumentNullException(nameof(groupsCountCalculator));
            mListCountCalculator = listCountCalculator ?? throw new ArgumentNullException(nameof(listCountCalculator));
            mListItemCountCalculator = listItemCountCalculator ?? throw new ArgumentNullException(nameof(listItemCountCalculator));
            mBreakInheritanceSiteCollectionCalculator = breakInheritanceSiteCollectionCalculator
                                                        ?? throw new ArgumentNullException(nameof(breakInheritanceSiteCollectionCalculator));
        }

        public void Put(SpoObject obj)
        {
            // Every object reaches all four calculators, and any filtering by object type happens
            // inside them.
            mGroupsCountCalculator.Put(obj);
            mListCountCalculator.Put(obj);
            mListItemCountCalculator.Put(obj);
            mBreakInheritanceSiteCollectionCalculator.Put(obj);
        }

        public void Put(System.Collections.Generic.IEnumerable<SpoObject> objects)
        {
            // A null sequence throws when enumerated, and an empty one leaves every calculator
            // unchanged.
            foreach (SpoObject obj in objects)
                Put(obj);
        }

        #region ISiteCollectionMetricCalculator implementation

        public SiteCollectionMetrics Calculate()
        {
            // This method resets nothing itself, so the counts reflect every object put so far.
            int groupsCount = mGroupsCountCalculator.Calculate();
            int listCount = mListCountCalculator.Calculate();
            int listItemCount = mListItemCountCalculator.Calculate();
            bool breakInheritanceCollectionForCollection = mBreakInheritanceSiteCollectionCalculator.Calculate();

            return new SiteCollectionMetrics(groupsCount, listCount, listItemCount, breakInheritanceCollectionForCollection);
        }

        #endregion
    }
}
