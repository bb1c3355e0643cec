// Written from their implementers and callers (the calculators beside this file,
// SiteCollectionConsumerAdapter): the metric calculator contracts, lost from this part (as 147's).
// Each takes the snapshot rows it counts and gives its metric through Calculate.
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.MetricCalculator.BreakInheritance
{
    interface IBreakInheritanceSiteCollectionCalculator : IMetricCalculator<bool>, IConsumer<SpoObject>, IConsumer<IEnumerable<SpoObject>>
    {
    }
}

namespace Ellavan.O365.Spa.Sit.MetricCalculator.ObjectTypeCount
{
    interface IObjectTypeCountCalculator : IMetricCalculator<int>, IConsumer<SpoObject>, IConsumer<IEnumerable<SpoObject>>
    {
    }
}

namespace Ellavan.O365.Spa.Sit.MetricCalculator.SiteCollectionMetric
{
    interface ISiteCollectionMetricCalculator : IMetricCalculator<SiteCollectionMetrics>, IConsumer<SpoObject>, IConsumer<IEnumerable<SpoObject>>
    {
    }
}

namespace Ellavan.O365.Spa.Sit.MetricCalculator.SiteCollectionsCount
{
    interface ISiteCollectionsCountCalculator : IMetricCalculator<int>, IConsumer<SiteCollection>, IConsumer<IEnumerable<SiteCollection>>
    {
    }
}
