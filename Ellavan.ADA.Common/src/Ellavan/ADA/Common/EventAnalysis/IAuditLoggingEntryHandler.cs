/*
 * Handles one AALResult._Event entry per call to ProcessEvent.
 */
using Ellavan.ADA.Common.Exchange2010;

namespace Ellavan.ADA.Common.EventAnalysis
{
    public interface IAuditLoggingEntryHandler
    {
        void ProcessEvent(AALResult._Event entry);
    }
}
