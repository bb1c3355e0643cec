/*
 * Buffers events with trace positions; two bool getters hand back older or current buffered events
 * as an IEventSet.
 */
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.EventsLibrary.Event.Filters;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    public interface IEventBuffer
    {
        void AddEvent(SqlEvent ev, TracePosition position);

        bool GetOldBufferedEvents(out IEventSet events);

        bool GetCurrentBufferdEvents(out IEventSet events);
    }
}
