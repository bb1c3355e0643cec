/*
 * Declares a provider that builds an audit logging entry handler from a given value of changes.
 */
using Ellavan.ADA.Common.EventAnalysis;

namespace Ellavan.ADA.Workflow
{
    public interface IGenericAalHandlerProvider<in T>
    {
        IAuditLoggingEntryHandler GetAuditLoggingEventHandler(T changes);
    }
}
