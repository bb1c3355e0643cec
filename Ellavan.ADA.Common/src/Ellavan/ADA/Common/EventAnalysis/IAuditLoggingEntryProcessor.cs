/*
 * Feeds audit logging entries to the supplied sequence of IAuditLoggingEntryHandler instances.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.EventAnalysis
{
    public interface IAuditLoggingEntryProcessor
    {
        void ProcessAuditLoggingEntries(IEnumerable<IAuditLoggingEntryHandler> handlers);
    }
}
