/*
 * Top-level log event filter that checks errors and warnings itself and hands out container
 * filters by host id and item filters by HostItemKey.
 */
using System;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    interface IStateInTimeLogEventFilter
    {
        bool IsErrorFiltered();
        bool IsWarningFiltered();
        IStateInTimeContainerLogEventFilter GetContainerLogEventFilter(Guid hostId);
        IStateInTimeItemLogEventFilter GetItemLogEventFilter(HostItemKey hostItemKey);
    }
}
