/*
 * A continuous provider change collector contract that also exposes the time its snapshot was
 * taken.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Workflow;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    interface IGpContiniousProviderChangeCollector : IContiniousProviderChangeCollector
    {
        System.DateTime TimeOfSnapshot { get; }
    }
}
