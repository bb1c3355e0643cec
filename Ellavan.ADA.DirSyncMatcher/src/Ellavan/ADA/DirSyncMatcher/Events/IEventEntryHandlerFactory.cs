/*
 * Contract that produces an event entry handler for a given change list, with separate forward and
 * backward variants.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventAnalysis;

namespace Ellavan.ADA.DirSyncMatcher
{
    public interface IEventEntryHandlerFactory
    {
        IEventEntryHandler GetForwardEventHandler(IList<ADChangeElem> changes);

        IEventEntryHandler GetBackwardEventHandler(IList<ADChangeElem> changes);
    }
}
