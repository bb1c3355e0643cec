namespace Ellavan.Auditing.Workflow
{
    using Common.Services.Threading;
    using ComponentModel;

    /// <summary>
    /// Provides interface for managing and orchestrating multiple <see cref="IWorkItem"/>s.
    /// </summary>
    public interface IWorkflow
    {
        /// <summary>
        /// Executes this workflow.
        /// </summary>
        WorkflowExecutionResult Execute(ICancellationToken cancellationToken);
    }
}
