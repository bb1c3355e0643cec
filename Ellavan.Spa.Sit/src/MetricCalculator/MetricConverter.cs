/*
 * Combines the metrics gathered before and after a site collection's contents are processed into
 * one SiteCollectionMetrics. The pre-metrics are required. Missing post-metrics yield a result
 * built only from the six pre-metric values.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.MetricCalculator
{
    internal static class MetricConverter
    {
        public static SiteCollectionMetrics GetSiteCollectionMetrics(
            PreSiteCollectionMetrics preSiteCollectionMetrics,
            PostSiteCollectionMetrics postSiteCollectionMetrics)
        {
            Throw.IfNull(preSiteCollectionMetrics, nameof(preSiteCollectionMetrics));

            // With no post-metrics the shorter constructor is used, so the list item, document and
            // everyone-shared counts are left to whatever that constructor sets.
            if (postSiteCollectionMetrics == null)
            {
                return new SiteCollectionMetrics(
                    preSiteCollectionMetrics.HasBreakInheritance,
                    preSiteCollectionMetrics.ShareByLinkEnabled,
                    preSiteCollectionMetrics.AnonymousSharingSitesCount,
                    preSiteCollectionMetrics.SitesCount,
                    preSiteCollectionMetrics.EmptyGroupsCount,
                    preSiteCollectionMetrics.GroupsCount);
            }

            // When both are present, the six pre-metric values go in the same order, followed by
            // the three post-metric counts.
            return new SiteCollectionMetrics(
                preSiteCollectionMetrics.HasBreakInheritance,
                preSiteCollectionMetrics.ShareByLinkEnabled,
                preSiteCollectionMetrics.AnonymousSharingSitesCount,
                preSiteCollectionMetrics.SitesCount,
                preSiteCollectionMetrics.EmptyGroupsCount,
                preSiteCollectionMetrics.GroupsCount,
                postSiteCollectionMetrics.ListItemsCount,
                postSiteCollectionMetrics.DocumentsCount,
                postSiteCollectionMetrics.EveryoneSharedObjectsCount);
        }
    }
}
