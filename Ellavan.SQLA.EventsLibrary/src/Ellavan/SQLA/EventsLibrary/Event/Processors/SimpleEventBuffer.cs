/*
 * An event buffer that holds at most one event set, the last one added. It never reports current
 * events and offers the held set as old buffered events.
 */
using Ellavan.Common.Logger.Client;
using Ellavan.SQLA.EventsLibrary.Common;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    public class SimpleEventBuffer:IEventBuffer
    {
        /// <summary>
        /// Replaced on each AddEvent and null until the first call.
        /// </summary>
        private SimpleEventSet _prevSet;
        #region Implementation of IEventBuffer

        public void AddEvent(SqlEvent ev, TracePosition position)
        {
            _prevSet = new SimpleEventSet(ev, position);
            Logger.Debug(string.Format("Saved single event ({0}) in simple event buffer, position {1}", SqlEventHelper.Str(ev), position.Time));
        }

        public bool GetCurrentBufferdEvents(out IEventSet events)
        {
            events = null;
            // Always reports no current events, whatever was added.
            return false;
        }

        public bool GetOldBufferedEvents(out IEventSet events)
        {
            // The held set is not cleared here, so repeated calls return the same set until
            // AddEvent replaces it.
            events = _prevSet;
            if (events != null)
                Logger.Debug(string.Format("Old buffered to {0}", events.Position.Time));
            return events != null;
        }
        #endregion
    }
}
