/*
 * Passes ELEntry entries to the supplied IEventEntryHandler sequence for processing.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.EventAnalysis
{
    public interface IEventEntryProcessor
    {
        void ProcessEventEntries(IEnumerable<IEventEntryHandler> handlers);
    }
}
