namespace Ellavan.Spa.Sit.Collect.Task
{
    using System;
    using System.Threading;

    /// <summary>
    /// The other half of this partial class is lost; its worker body is written from the half that
    /// stands (StartNewProcessingThread raises the thread count before starting the worker,
    /// StartTaskProcessing drains the queue, PotentiallySetFinishEvent sets FinishHandle once no
    /// work and no worker is left): a failing task is logged and ends its worker, and the worker
    /// always gives back its slot.
    /// </summary>
    internal partial class TaskScheduler
    {
        private void ProcessTasks(Action task)
        {
            try
            {
                this.StartTaskProcessing(task);
            }
            catch (Exception e)
            {
                logger.Error("State-in-time collect task failed", e);
            }
            finally
            {
                Interlocked.Decrement(ref this.currentThreadCount);
                this.PotentiallySetFinishEvent();
            }
        }
    }
}
