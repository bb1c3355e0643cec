using Ellavan.O365.Teams.Common;

namespace Ellavan.O365.Teams.AuditRunner.Workflows
{
    /// <summary>
    /// A step of an audit task: which task it reports as, and whether its completion code is kept
    /// in the working folder for the next step of the same cycle.
    /// </summary>
    public interface IWorkflow
    {
        bool StoreCompletionResult { get; }

        AuditTaskType AuditTaskType { get; }
    }

    /// <summary>
    /// A workflow run once per scope item of the plan.
    /// </summary>
    public interface ISingleItemWorkflow : IWorkflow
    {
        CompletionCode Run(SingleItemCollectorContext context);
    }

    /// <summary>
    /// A workflow run once for all scope items of the plan.
    /// </summary>
    public interface IAllItemsWorkflow : IWorkflow
    {
        CompletionCode Run(AllItemsCollectorContext context);
    }
}
