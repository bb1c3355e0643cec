/*
 * Pulls every entry from the event log manager and hands each one to every supplied handler, entry
 * by entry, so all handlers see one entry before any handler sees the next.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Management;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.EventAnalysis
{
    public class EventEntryProcessor : IEventEntryProcessor
    {
        private readonly IEventLogManager _eventLogManager;

        public EventEntryProcessor(IEventLogManager eventLogManager)
        {
            _eventLogManager = eventLogManager;
        }

        #region Implementation of IEventEntryProcessor

        /// <summary>
        /// The handlers sequence is enumerated again for each entry, so a lazily built sequence is
        /// rebuilt once per entry.
        /// </summary>
        public void ProcessEventEntries(IEnumerable<IEventEntryHandler> handlers)
        {            
            foreach (var entry in _eventLogManager.GetEntries())
            {               
                foreach (var handler in handlers)
                {                    
                    handler.ProcessEvent(entry);
                    
                }
            }
        }

        #endregion
    }
}
