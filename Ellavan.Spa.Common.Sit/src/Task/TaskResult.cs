/*
 * The three outcomes a task passes to its next step: succeeded, failed or cancelled.
 */
namespace Ellavan.Spa.Common.Sit.Task
{
    public enum TaskResult
    {
        Succeeded,

        Failed,

        Cancelled
    }
}
