/*
 * Buffered trace events under a key, dequeued one event and position at a time.
 */
using Ellavan.SQLA.EventsLibrary.Common;

internal interface IBufferedTraceEvents
{
    string GetKey();

    void Register(TraceInitInfo initInfo, TracePosition position, bool flag);

    bool HasPending();

    bool TryDequeue(out SqlEvent sqlEvent, out TracePosition position);
}
