/*
 * Appends trace data and exposes events with their TraceCollectResult through a callback.
 */
using System;

using Ellavan.SQLA.EventsLibrary.Common;

internal interface IEventSink
{
    void Append(TraceInitInfo initInfo, TracePosition position, bool flag);

    void ForEachEvent(Action<SqlEvent, TraceCollectResult> action);
}
