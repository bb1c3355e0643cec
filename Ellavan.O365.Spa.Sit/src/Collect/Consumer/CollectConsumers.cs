// Written from their implementers and callers (CollectConsumerAdapter, WebConsumerAdapter,
// ICollectConsumer, IWebConsumer, SnapshotCollector, PrincipalProcessor): the principal, membership
// and site object consumer contracts, lost from this part (as 147's). Each implementer disposes
// what it writes to.
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor;

namespace Ellavan.O365.Spa.Sit.Collect.Consumer
{
    interface IPrincipalConsumer : IDisposableConsumer<MPrincipal>, IConsumer<IEnumerable<MPrincipal>>
    {
    }

    interface IMembershipConsumer : IDisposableConsumer<MRelation>, IConsumer<IEnumerable<MRelation>>
    {
    }

    interface ISiteObjectConsumer : IDisposableConsumer<SiteContentObject>, IConsumer<IEnumerable<SiteContentObject>>,
        IDisposableConsumer<SharingLink>, IConsumer<IEnumerable<SharingLink>>
    {
    }
}
