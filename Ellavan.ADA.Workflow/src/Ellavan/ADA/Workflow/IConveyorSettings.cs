/*
 * Declares settings for a conveyor that expose the task information.
 */
using Ellavan.ADA.Common;

namespace Ellavan.ADA.Workflow
{
    public interface IConveyorSettings
    {
        CTaskInfo TaskInfo { get; }
    }
}
