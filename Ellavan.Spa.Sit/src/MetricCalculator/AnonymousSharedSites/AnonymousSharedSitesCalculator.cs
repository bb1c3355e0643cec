/*
 * Collects the ids of web objects that carry a nonzero anonymous policy, but only when the web
 * application's anonymous settings allow anonymous access. That decision is made once, from the
 * settings list given to the constructor. Calculate returns how many distinct ids have been
 * collected. Dispose hands the id set to the consumer and then disposes the consumer.
 */
namespace Ellavan.Spa.Sit.MetricCalculator.AnonymousSharedSites
{
    using System.Collections.Generic;
    using System.Linq;
    using Ellavan.Spa.Common.Consumer;
    using Ellavan.Spa.Sit.Snapshot.Entity.Common;
    using Ellavan.Spa.Sit.Snapshot.Entity.Enums;
    using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

    internal sealed class AnonymousSharedSitesCalculator : IAnonymousSharedSitesCalculator
    {
        private readonly IDisposableConsumer<int> anonymousSharedSitesCountConsumer;
        /// <summary>
        /// A set, so an id put twice is counted once.
        /// </summary>
        private HashSet<int> anonymousSharedSites;
        private bool shouldProcess;
        private bool isAnonymousSharingEnabled;

        public AnonymousSharedSitesCalculator(IDisposableConsumer<int> anonymousSharedSitesCountConsumer, IList<Anonymous> anonymousInfo)
        {
            this.anonymousSharedSitesCountConsumer = anonymousSharedSitesCountConsumer;
            // Evaluated once here; entries added to anonymousInfo later do not change the result.
            this.isAnonymousSharingEnabled = IsAnonymousSharingEnabled(anonymousInfo);
            this.anonymousSharedSites = new HashSet<int>();
            this.anonymousSharedSites = new HashSet<int>();
        }

        /// <summary>
        /// Returns false if the first entry for Zone.AllZones has policy DenyAll. A missing
        /// AllZones entry counts as policy None. Otherwise, returns true at the first entry whose
        /// IsAnonymousAllowed is Enabled and whose policy is DenyWrite or None. For example,
        /// AllZones with DenyWrite plus an Enabled entry with None gives true. An empty list gives
        /// false.
        /// </summary>
        private bool IsAnonymousSharingEnabled(IList<Anonymous> anonymousInfo)
        {

            Anonymous anonymousAllZonesConfig = anonymousInfo.FirstOrDefault(info => info.Zone == Zone.AllZones);
            AnonymousPolicy policy = anonymousAllZonesConfig?.Policy ?? AnonymousPolicy.None;

            if (policy == AnonymousPolicy.DenyAll)
            {
                return false;
            }

            // Only holds the entry currently being checked; its value does not outlive the loop.
            Anonymous enabledConfig = default;
            foreach (Anonymous config in anonymousInfo) {
                if (config.IsAnonymousAllowed != AnonymousAllowedState.Enabled)
                {
                    continue;
                }

                enabledConfig = config;

                if (enabledConfig.Policy == AnonymousPolicy.DenyWrite || enabledConfig.Policy == AnonymousPolicy.None)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Skips anything that is not a web, everything when anonymous sharing is disabled, and
        /// webs whose AnonymousPolicy is zero.
        /// </summary>
        public void Put(SPObject spObject)
        {
            if (spObject.Type != Snapshot.Entity.Enums.ObjectType.Web)
            {
                return;
            }

            if (!isAnonymousSharingEnabled)
            {
                return;
            }

            if (spObject.AnonymousPolicy == 0)
            {
                return;
            }

            anonymousSharedSites.Add(spObject.Id);
        }

        public void Put(IEnumerable<SPObject> items)
        {
            foreach (SPObject item in items)
            {
                Put(item);
            }
        }

        /// <summary>
        /// Returns the running count of distinct ids and does not clear the set, so repeated calls
        /// give the same value until more webs are put.
        /// </summary>
        public int Calculate()
        {
            return anonymousSharedSites.Count;
        }

        /// <summary>
        /// The consumer receives the set of ids itself, not the count that Calculate returns.
        /// </summary>
        private void PassResultToNextConsumer()
        {
            anonymousSharedSitesCountConsumer.Put(anonymousSharedSites);
        }

        /// <summary>
        /// Public, as the calculators' owner (SiteCollectionMetricCalculators) disposes it: the
        /// anonymously shared site ids go to the writer (PassResultToNextConsumer, otherwise never
        /// called), then the writer is disposed.
        /// </summary>
        public void Dispose()
        {
            PassResultToNextConsumer();
            anonymousSharedSitesCountConsumer.Dispose();
        }
    }
}
