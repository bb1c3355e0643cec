/*
 * Accepts events, filters them and forwards them to an IEventListener, while tracking whether any
 * warning or error was seen. AddEvent works in a fixed order: the omit-list check, then the
 * EventAdding subscribers, then the severity flags, and finally the optional cache, which decides
 * whether a non-error event is written. The cache is installed with InitCache and cleared with
 * ResetCache. HasErrors and HasWarnings combine the flags with the cache's contents.
 */
using Ellavan.SQLA.Common.ErrorReporting.Cache;
using Ellavan.SQLA.Common.ErrorReporting.Common;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.SQLA.Common.ErrorReporting
{

    public class HealthProvider : IHealthProvider
    {
        private readonly IEventListener _eventListener;
        /// <summary>
        /// Optional; when it is null, no event is omitted.
        /// </summary>
        private readonly IEventOmitList _eventOmitList;
        private IEventsCache _eventCache;
        private bool _hasErrors;
        private bool _hasWarnings;
        private EventHandler<ProcessLogRecordArgs> _eventAdding;

        public HealthProvider(IEventListener eventListener, IEventOmitList eventOmit)
        {
            if(eventListener == null)
                throw new ArgumentNullException(nameof(eventListener));
            _eventListener = eventListener;
            _eventOmitList = eventOmit;
        }

        public void AddEvent(Event ev)
        {
            if(!this.ProcessOmitList(ev))
            {
                Trace.TraceInformation(String.Format("AddEvent omitted: {0}", ev));
                return;
            }

            // Subscribers run before the flags are set and before writing, so an exception thrown
            // by a handler stops this event from being recorded or written.
            _eventAdding?.Invoke(this, new ProcessLogRecordArgs() { Event = ev });

            // Flags are set before the cache decision, so a warning that the cache suppresses
            // still makes HasWarnings true.
            if(ev.Type == EventType.Warning)
                _hasWarnings = true;
            if (ev.Type == EventType.Error)
                _hasErrors = true;

            if (this.ProcessEventCaching(ev))
            {
                _eventListener.WriteEvent(ev);
                Trace.TraceInformation(String.Format("AddEvent added: {0}", ev));
            }
            else
            {
                Trace.TraceInformation(String.Format("AddEvent removed from cache: {0}", ev));
            }
        }
        
        /// <summary>
        /// Once the flag is set it answers directly; otherwise the cached events are searched,
        /// which gives false when no cache is installed.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                if(!_hasErrors)
                {
                    return this.GetEvents()
                        .Any(e => e.Type == EventType.Error);
                }
                
                return _hasErrors;
            }
        }

        public bool HasWarnings
        {
            get 
            {
                if(!_hasWarnings)
                {
                    return this.GetEvents()
                        .Any(e => e.Type == EventType.Warning);
                }

                return _hasWarnings;
            }           
        }

        public void InitCache(IEventsCache cache)
        {
            _eventCache = cache;
        }

        /// <summary>
        /// Only the cache is cleared; the _hasErrors and _hasWarnings flags keep their values.
        /// </summary>
        public void ResetCache()
        {
            _eventCache?.Reset();
        }

        private bool ProcessOmitList(Event ev)
        {
            if (_eventOmitList == null)
                return true;

            return !_eventOmitList.IsOmitted(ev);
        }

        /// <summary>
        /// Errors always bypass the cache and are written. Other events are written only if the
        /// cache's ProcessEvent returns true, or always when no cache is installed.
        /// </summary>
        private bool ProcessEventCaching(Event ev)
        {
            if(ev.Type == EventType.Error)
                return true;

            if(_eventCache != null)
            {
                return _eventCache.ProcessEvent(ev);
            }

            return true;
        }

        private IEnumerable<Event> GetEvents()
        {
            if (_eventCache != null)
            {
                return _eventCache.GetEvents();
            }

            return Enumerable.Empty<Event>();
        }

        public event EventHandler<ProcessLogRecordArgs> EventAdding
        {
            add => _eventAdding += value;
            remove => _eventAdding -= value;
        }
    }

    public class ProcessLogRecordArgs : EventArgs
    {
        private Event _event;

        public Event Event
        {
            get => _event;
            set => _event = value;
        }

    }
}
