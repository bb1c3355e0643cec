/*
 * Common status that also returns the SPO container status for a host id.
 */
using System;
using Ellavan.Spa.Common.Sit.StatusStorage;

namespace Ellavan.O365.Spa.Sit.Status
{
    interface ISpoCommonStatus: ICommonStatus
    {
        ISpoContainerStatus GetSpoContainerStatus(Guid hostId);
    }
}
