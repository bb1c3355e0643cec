/*
 * Contract for a processor tied to one EventType and TraceInitInfo, with an Enabled flag;
 * Configure supplies its filter, buffer, server, item info and merge interval, while ProcessEvent
 * and GetBufferedEvents each return a bool plus an out ActivityInfo.
 */
using System;

using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.EventsLibrary.Event.Filters;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    public interface IEventProcessor
    {
        EventType EventType { get; }

        TraceInitInfo InitInfo { get; }

        bool Enabled { get; }

        bool ProcessEvent(SqlEvent sqlEvent, TracePosition position, out ActivityInfo activityInfo);
        bool GetBufferedEvents(out ActivityInfo activityInfo);

        void Configure(Guid moGuid, IEventFilter eventFilter, IEventBuffer eventBuffer, IServer server, string moName, IItemInfo itemInfo, int mergeInterval);
    }
}
