/*
 * Handles one ELEntry per call, as passed in by a processor.
 */
namespace Ellavan.ADA.Common.EventAnalysis
{
    public interface IEventEntryHandler
    {
        void ProcessEvent(ELEntry entry);
    }
}
