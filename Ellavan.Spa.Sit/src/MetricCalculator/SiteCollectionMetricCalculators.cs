/*
 * Bundles six calculators that each work out one site collection metric, exposes them so callers
 * can feed them data, and reads them all into a PreSiteCollectionMetrics. A calculator left null
 * is allowed and yields a fallback value. Calculate has to come before Dispose. Dispose has the
 * empty groups calculator send its ids to its consumer, and after that, with
 * EmptyGroupsCalculator, Calculate throws ObjectDisposedException.
 */
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.MetricCalculator.AnonymousSharedSites;
using Ellavan.Spa.Sit.MetricCalculator.BreakInheritanceSiteCollectionCount;
using Ellavan.Spa.Sit.MetricCalculator.EmptyGroups;
using Ellavan.Spa.Sit.MetricCalculator.GroupsCount;
using Ellavan.Spa.Sit.MetricCalculator.ShareByLinkSc;
using Ellavan.Spa.Sit.MetricCalculator.SitesCount;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.MetricCalculator
{
    internal class SiteCollectionMetricCalculators : IPreSiteCollectionMetricsCalculators
    {
        private readonly IGroupsCountCalculator groupsCountCalculator;
        private readonly IEmptyGroupsCalculator emptyGroupsCalculator;
        private readonly IShareByLinkScCalculator shareByLinkScCalculator;
        private readonly IBreakInheritanceSiteCollectionCalculator breakInheritanceScCalculator;
        private readonly IWebSitesCountCalculator sitesCountCalculator;
        private readonly IAnonymousSharedSitesCalculator anonymousSharedSitesCalculator;

        /// <summary>
        /// No argument is checked; any may be null, which Calculate and Dispose handle with
        /// null-conditional calls.
        /// </summary>
        public SiteCollectionMetricCalculators(
            IGroupsCountCalculator groupsCountCalculator,
            IEmptyGroupsCalculator emptyGroupsCalculator,
            IShareByLinkScCalculator shareByLinkScCalculator,
            IBreakInheritanceSiteCollectionCalculator breakInheritanceScCalculator,
            IWebSitesCountCalculator sitesCountCalculator,
            IAnonymousSharedSitesCalculator anonymousSharedSitesCalculator)
        {
            this.groupsCountCalculator = groupsCountCalculator;
            this.emptyGroupsCalculator = emptyGroupsCalculator;
            this.shareByLinkScCalculator = shareByLinkScCalculator;
            this.breakInheritanceScCalculator = breakInheritanceScCalculator;
            this.sitesCountCalculator = sitesCountCalculator;
            this.anonymousSharedSitesCalculator = anonymousSharedSitesCalculator;
        }

        public IGroupsCountCalculator GroupsCountCalculator => groupsCountCalculator;

        public IEmptyGroupsCalculator EmptyGroupsCalculator => emptyGroupsCalculator;

        public IShareByLinkScCalculator ShareByLinkScCalculator => shareByLinkScCalculator;

        public IBreakInheritanceSiteCollectionCalculator BreakInheritanceScCalculator => breakInheritanceScCalculator;

        public IWebSitesCountCalculator SitesCountCalculator => sitesCountCalculator;

        public IAnonymousSharedSitesCalculator AnonymousSharedSitesCalculator => anonymousSharedSitesCalculator;

        public PreSiteCollectionMetrics Calculate()
        {
            // A missing calculator gives false for the flags and -1 for the counts, so -1 marks a
            // count that was not calculated rather than zero. For example, with no groups
            // calculator, groupsCount is -1.
            bool hasBreakInheritance = BreakInheritanceScCalculator?.Calculate() ?? false;
            // With ShareByLinkScCalculator this throws InvalidOperationException unless both farm
            // and site collection data were put.
            bool shareByLinkScEnabled = ShareByLinkScCalculator?.Calculate() ?? false;
            int emptyGroupsCount = EmptyGroupsCalculator?.Calculate() ?? -1;
            int groupsCount = GroupsCountCalculator?.Calculate() ?? -1;
            int anonymousSharingSitesCount = AnonymousSharedSitesCalculator?.Calculate() ?? -1;
            int sitesCount = SitesCountCalculator?.Calculate() ?? -1;

            return new PreSiteCollectionMetrics(
                hasBreakInheritance,
                shareByLinkScEnabled,
                anonymousSharingSitesCount,
                sitesCount,
                emptyGroupsCount,
                groupsCount);
        }

        /// <summary>
        /// Only the empty groups and anonymous shared sites calculators are disposed; the other
        /// four are left as they are.
        /// </summary>
        public void Dispose()
        {
            EmptyGroupsCalculator?.Dispose();
            AnonymousSharedSitesCalculator?.Dispose();
        }
    }
}
