/*
 * Declares a provider that hands out an audit logging entry handler.
 */
using Ellavan.ADA.Common.EventAnalysis;

namespace Ellavan.ADA.Workflow
{
    public interface IAuditLoggingEntryHandlerProvider
    {
        IAuditLoggingEntryHandler GetAuditLoggingEventHandler();
    }
}
