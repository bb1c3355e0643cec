/*
 * Declares a provider that hands out an event entry handler.
 */
using Ellavan.ADA.Common.EventAnalysis;

namespace Ellavan.ADA.Workflow
{
    public interface IEventEntryHandlerProvider
    {
        IEventEntryHandler GetEventHandler();
    }
}
