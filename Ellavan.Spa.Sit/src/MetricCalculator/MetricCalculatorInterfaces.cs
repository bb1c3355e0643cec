// Written from their implementers and callers (the calculators beside this file,
// SiteCollectionMetricCalculators, WebApplicationConsumerAdapter, ScSnapshotProcessorMetricsDecorator):
// the metric calculator contracts, lost from this part. Each takes the snapshot rows it counts and
// gives its metric through Calculate.
using System;
using System.Collections.Generic;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.MetricCalculator
{
    interface IPreSiteCollectionMetricsCalculators : IMetricCalculator<PreSiteCollectionMetrics>, IDisposable
    {
        GroupsCount.IGroupsCountCalculator GroupsCountCalculator { get; }
        EmptyGroups.IEmptyGroupsCalculator EmptyGroupsCalculator { get; }
        ShareByLinkSc.IShareByLinkScCalculator ShareByLinkScCalculator { get; }
        BreakInheritanceSiteCollectionCount.IBreakInheritanceSiteCollectionCalculator BreakInheritanceScCalculator { get; }
        SitesCount.IWebSitesCountCalculator SitesCountCalculator { get; }
        AnonymousSharedSites.IAnonymousSharedSitesCalculator AnonymousSharedSitesCalculator { get; }
    }

    interface IPostSiteCollectionMetricsCalculators : IMetricCalculator<PostSiteCollectionMetrics>, IDisposable
    {
    }
}

namespace Ellavan.Spa.Sit.MetricCalculator.AnonymousSharedSites
{
    interface IAnonymousSharedSitesCalculator : IMetricCalculator<int>, IDisposable, IConsumer<SPObject>, IConsumer<IEnumerable<SPObject>>
    {
    }
}

namespace Ellavan.Spa.Sit.MetricCalculator.BreakInheritanceSiteCollectionCount
{
    interface IBreakInheritanceSiteCollectionCalculator : IMetricCalculator<bool>, IConsumer<SPObject>, IConsumer<IEnumerable<SPObject>>
    {
    }
}

namespace Ellavan.Spa.Sit.MetricCalculator.EmptyGroups
{
    interface IEmptyGroupsCalculator : IMetricCalculator<int>, IDisposable, IConsumer<SPGroup>, IConsumer<IEnumerable<SPGroup>>,
        IConsumer<SPGroupMembership>, IConsumer<IEnumerable<SPGroupMembership>>
    {
    }
}

namespace Ellavan.Spa.Sit.MetricCalculator.EveryoneSharedObjects
{
    interface IEveryoneSharedObjectsCalculator : IMetricCalculator<int>, IConsumer<int>, IConsumer<IEnumerable<int>>
    {
    }
}

namespace Ellavan.Spa.Sit.MetricCalculator.GroupsCount
{
    interface IGroupsCountCalculator : IMetricCalculator<int>, IConsumer<SPGroup>, IConsumer<IEnumerable<SPGroup>>
    {
    }
}

namespace Ellavan.Spa.Sit.MetricCalculator.ShareByLinkSc
{
    interface IShareByLinkScCalculator : IMetricCalculator<bool>, IConsumer<Farm>, IConsumer<IEnumerable<Farm>>,
        IConsumer<SiteCollection>, IConsumer<IEnumerable<SiteCollection>>
    {
    }
}

namespace Ellavan.Spa.Sit.MetricCalculator.SiteCollectionsCount
{
    interface ISiteCollectionsCountCalculator : IMetricCalculator<int>, IConsumer<SiteCollection>, IConsumer<IEnumerable<SiteCollection>>
    {
    }
}

namespace Ellavan.Spa.Sit.MetricCalculator.SitesCount
{
    interface IWebSitesCountCalculator : IMetricCalculator<int>, IConsumer<SPObject>, IConsumer<IEnumerable<SPObject>>
    {
    }
}

namespace Ellavan.Spa.Sit.Snapshot.Processor
{
    interface ISiteCollectionSnapshotProcessor : ISnapshotProcessor<Reader.ISiteCollectionSnapshotReader>
    {
    }
}
