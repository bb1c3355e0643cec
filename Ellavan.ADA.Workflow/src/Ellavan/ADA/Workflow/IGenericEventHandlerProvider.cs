/*
 * Declares a provider that builds an event entry handler from a given value of changes.
 */
using Ellavan.ADA.Common.EventAnalysis;

namespace Ellavan.ADA.Workflow
{
    public interface IGenericEventHandlerProvider<in T>
    {
        IEventEntryHandler GetEventHandler(T changes);
    }
}
