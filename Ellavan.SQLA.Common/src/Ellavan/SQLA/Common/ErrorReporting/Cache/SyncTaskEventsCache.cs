/*
 * Keeps current sync-task events by trying the base class's file path first and using the
 * in-memory path only when the file call returns false, for both storing an event and reading
 * events back.
 */
namespace Ellavan.SQLA.Common.ErrorReporting.Cache
{
    using System.Collections.Generic;
    using Ellavan.SQLA.Common.ErrorReporting.Common;

    public class SyncTaskEventsCache : EventsCache
    {
        /// <summary>
        /// Processes events from current sync-task.
        /// </summary>
        protected override bool ProcessEventInternal(Event @event)
        {
            bool result;
            // A true return means the file path handled the event, and its own outcome comes back
            // through result.
            if (FileProcessEvent(@event, out result))
                return result;

            return MemoryProcessEvent(@event);
        }

        /// <summary>
        /// Gets current sync-task events.
        /// </summary>
        protected override IEnumerable<Event> GetEventsInternal()
        {
            IEnumerable<Event> events;
            if (FileGetEvents(out events))
                return events;

            return MemoryGetEvents();
        }
    }
}
