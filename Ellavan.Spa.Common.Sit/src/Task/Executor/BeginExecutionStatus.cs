/*
 * Tells whether submitted work started at once or was queued.
 */
namespace Ellavan.Spa.Common.Sit.Task.Executor
{
    internal enum BeginExecutionStatus
    {
        Started,

        Queued
    }
}
