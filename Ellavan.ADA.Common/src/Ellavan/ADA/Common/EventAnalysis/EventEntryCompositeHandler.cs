/*
 * Passes one event entry to each handler in the order the constructor received them; the handlers
 * are copied into a private list at construction, so later changes to the source sequence are not
 * seen.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.EventAnalysis
{
    public class EventEntryCompositeHandler : IEventEntryHandler
    {
        private List<IEventEntryHandler> _handlers = new List<IEventEntryHandler>();

        public EventEntryCompositeHandler(IEnumerable<IEventEntryHandler> handlers)
        {
            _handlers.AddRange(handlers);
        }

        #region Implementation of IEventEntryHandler

        public void ProcessEvent(ELEntry entry)
        {
            foreach (var handler in _handlers)
            {
                handler.ProcessEvent(entry);
            }
        }

        #endregion
    }
}
