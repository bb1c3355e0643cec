namespace Ellavan.Auditing.Workflow
{
    using Common.Services;
    using Common.Services.Threading;

    /// <summary>
    /// Defines abstraction for the work a workflow can execute.
    /// </summary>
    public interface IWorkItem
    {
        /// <summary>
        /// Executes this workflow item.
        /// </summary>
        void Execute(ICancellationToken cancellationToken);
    }
}
