/*
 * Declares a processor that takes extra information in one of two forms: a list of change
 * providers, or an event entry handler together with an audit logging entry handler.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common.EventAnalysis;

namespace Ellavan.ADA.Workflow
{
    public interface IProviderEventProcessor
    {
        void AddInformation(List<IChangeProvider> providers);
        void AddInformation(IEventEntryHandler eventHandler, IAuditLoggingEntryHandler aalHandler);
    }
}
