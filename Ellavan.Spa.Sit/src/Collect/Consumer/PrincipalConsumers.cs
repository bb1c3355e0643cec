// Written from their implementers and callers (PrincipalConsumerCompositor, CollectConsumerAdapter,
// SharePointObjectConsumerAdapter, SitCollector, PrincipalProcessor): the principal, membership and
// SharePoint user consumer contracts, lost from this part.
using System;
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
using Ellavan.Spa.Sit.Collect.PrincipalProcessor;

namespace Ellavan.Spa.Sit.Collect.Consumer
{
    interface IPrincipalConsumer : IConsumer<MPrincipal>, IConsumer<IEnumerable<MPrincipal>>
    {
    }

    interface IMembershipConsumer : IConsumer<MRelation>, IConsumer<IEnumerable<MRelation>>
    {
    }

    interface ISharePointUserConsumer : IDisposableConsumer<SharePointUser>, IConsumer<IEnumerable<SharePointUser>>
    {
    }
}
