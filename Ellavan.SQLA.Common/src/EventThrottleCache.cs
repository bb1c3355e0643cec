/*
 * Throttles repeated events. It remembers when each distinct event was last accepted and rejects
 * repeats that arrive within a minimum interval. Events with equal content count as the same
 * event, and one lock guards all access.
 */
using System;
using System.Collections.Generic;
using Ellavan.SQLA.Common.ErrorReporting.Cache;
using Ellavan.SQLA.Common.ErrorReporting.Common;

internal sealed class EventThrottleCache : IEventsCache
{
    private readonly Dictionary<Event, DateTime> _events = new Dictionary<Event, DateTime>(new EventEqualityComparer());
    private readonly TimeSpan _minimumInterval;
    private readonly object syncRoot = new object();

    public EventThrottleCache(TimeSpan minimumInterval)
    {
        _minimumInterval = minimumInterval;
    }

    public bool ProcessEvent(Event evt)
    {
        DateTime dt = DateTime.UtcNow;
        lock (syncRoot)
        {
            if (_events.ContainsKey(evt))
            {
                // With a 5-second interval, a repeat 3 seconds later is rejected and its time is
                // not stored, so the window runs from the last accepted occurrence. A zero
                // interval accepts every event.
                if (LimitCacheIntervalForEvents() && (dt - _events[evt]) <= _minimumInterval)
                    return false;

                _events[evt] = dt;
                return true;
            }

            _events.Add(evt, dt);
            return true;
        }
    }

    public IEnumerable<Event> GetEvents()
    {
        lock (syncRoot)
        {
            // Returns a copy, so callers can enumerate it while other threads change the cache.
            return new List<Event>(_events.Keys);
        }
    }

    public void Reset()
    {
        lock (syncRoot)
        {
            _events.Clear();
        }
    }

    private bool LimitCacheIntervalForEvents()
    {
        return _minimumInterval != TimeSpan.Zero;
    }
}
