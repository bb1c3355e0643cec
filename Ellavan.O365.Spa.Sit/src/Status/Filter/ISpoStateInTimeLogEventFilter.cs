/*
 * Extends the log event filter with SPO-specific container filters looked up by host id.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    interface ISpoStateInTimeLogEventFilter: IStateInTimeLogEventFilter
    {
        ISpoStateInTimeContainerLogEventFilter GetSpoContainerLogEventFilter(Guid hostId);
    }
}
