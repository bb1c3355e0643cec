/*
 * Groups incoming events into fixed time windows of length _mDt and merges equal events within a
 * window using the supplied comparer. Each event's time is rounded down to its window start. When
 * an event falls at least one window past the current set, that set becomes the old set and a
 * fresh one starts. Callers either read the old set once, which empties it, or peek at the current
 * set.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Logger.Client;
using Ellavan.SQLA.EventsLibrary.Common;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    public class MergeEventBuffer :
        IEventBuffer
    {
        private DictionaryEventSet _oldEventSet;
        private DictionaryEventSet _currentEventSet;
        private readonly TimeSpan _mDt;
        private readonly IEqualityComparer<Common.SqlEvent> _evComparer;

        public MergeEventBuffer(TimeSpan mDt, IEqualityComparer<Common.SqlEvent> evComparer)
        {
            _mDt = mDt;
            _evComparer = evComparer;
            _oldEventSet = new DictionaryEventSet(evComparer);
            _currentEventSet = new DictionaryEventSet(evComparer);
        }

        public void AddEvent(Common.SqlEvent ev, Common.TracePosition position)
        {
            // Example: with a 10-second window, 12:00:07 maps to 12:00:00 and 12:00:13 maps to
            // 12:00:10.
            var time = GetSetTime(position.Time);
            Logger.Debug(Resources.Traces.DBG_SET_TIME.F(position.Time, time));

            if (_currentEventSet.IsEmpty)
            {
                _currentEventSet = new DictionaryEventSet(_evComparer, time);
            }
            else if (time - _currentEventSet.SetTime >= _mDt)
            {
                // Any old set that was not yet read is replaced here.
                _oldEventSet = _currentEventSet;
                _currentEventSet = new DictionaryEventSet(_evComparer, time);
                Logger.Debug(Resources.Traces.DBG_NEW_EVENT_SET.F(_currentEventSet.SetTime, time));
            }

            _currentEventSet.AddEvent(ev, time);
            Logger.Debug(Resources.Traces.DBG_ADD_EVENT.F(ev.Str(), position.Time));
        }

        public bool GetOldBufferedEvents(out Common.IEventSet events)
        {
            bool result = GetEvents(_oldEventSet, out events);
            // Reset after every read, so a completed set is handed out at most once.
            _oldEventSet = new DictionaryEventSet(_evComparer);
            return result;
        }

        public bool GetCurrentBufferdEvents(out Common.IEventSet events)
        {
            return GetEvents(_currentEventSet, out events);
        }

        private bool GetEvents(DictionaryEventSet set, out Common.IEventSet events)
        {
            events = null;

            if (set.IsEmpty) 
                return false;

            events = set;
            Logger.Debug(Resources.Traces.DBG_EVENT_SET_FOUND.F(events.Position.Time));

            return true;
        }

        private DateTime GetSetTime(DateTime time)
        {
            var mticks = _mDt.Ticks;
            var ticks = time.Ticks;
            // Subtracting the remainder of the ticks aligns the time to a multiple of the window
            // length, counted from DateTime's zero tick.
            var setTime = time.AddTicks(-(ticks % mticks));
            return setTime;
        }
    }
}
