/*
 * Conveyor options; incremental update is on unless a caller turns it off.
 */
namespace Ellavan.ADA.Workflow
{
    public class ConveyorSettings
    {
        public bool IncrementalUpdate { get; set; } = true;
    }
}
