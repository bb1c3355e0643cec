/*
 * Decides whether sharing by link is possible for a site collection. The result stays true only if
 * the farm has both guest sharing flags set and the site collection has ShareByLinkEnabled. Each
 * of the two inputs may be put exactly once, and Calculate refuses to answer until both have
 * arrived.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Consumer;
using EntityCommon = Ellavan.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.Spa.Sit.MetricCalculator.ShareByLinkSc
{
    internal class ShareByLinkScCalculator : IShareByLinkScCalculator
    {
        private bool pushedFarmData;
        private bool pushedSiteCollectionData;
        /// <summary>
        /// Starts true and is only ever ANDed, so any one false flag makes the result false for
        /// good.
        /// </summary>
        private bool enabled = true;

        public void Put(EntityCommon.Farm farm)
        {
            if (pushedFarmData)
            {
                throw new InvalidOperationException("FarmMetricsCalculator already received it's data");
            }

            enabled &= farm.GuestSharingEnabled && farm.GuestSharingUIEnabled;

            pushedFarmData = true;
        }

        /// <summary>
        /// A sequence with two farms throws on the second after the first has already been applied;
        /// an empty sequence leaves the farm data missing.
        /// </summary>
        public void Put(IEnumerable<EntityCommon.Farm> data)
        {
            foreach (EntityCommon.Farm farm in data)
            {
                Put(farm);
            }
        }

        public void Put(EntityCommon.SiteCollection siteCollection)
        {
            if (pushedSiteCollectionData)
            {
                throw new InvalidOperationException("SiteCollectionMetricsCalculator already received it's data");
            }

            enabled &= siteCollection.ShareByLinkEnabled;

            pushedSiteCollectionData = true;
        }

        public void Put(IEnumerable<EntityCommon.SiteCollection> data)
        {
            foreach (EntityCommon.SiteCollection siteCollection in data)
            {
                Put(siteCollection);
            }
        }

        public bool Calculate()
        {
            if (!pushedFarmData)
            {
                throw new InvalidOperationException("FarmMetricsCalculator has not been initiated");
            }

            if (!pushedSiteCollectionData)
            {
                throw new InvalidOperationException("SiteCollectionMetricsCalculator has not been initiated");
            }

            return enabled;
        }
    }
}
