/*
 * Declares a factory that returns the event entry processor and the audit logging entry processor.
 */
using Ellavan.ADA.Common.EventAnalysis;

namespace Ellavan.ADA.Workflow
{
    public interface IEventProcessorsFactory
    {
        IEventEntryProcessor GetEventEntryProcessor();

        IAuditLoggingEntryProcessor GetAuditLoggingEntryProcessor();
    }
}
