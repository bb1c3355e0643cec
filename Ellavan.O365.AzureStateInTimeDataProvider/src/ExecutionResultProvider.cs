using Ellavan.Auditing.Workflow;

/// <summary>
/// Supplies the result of a workflow component's run (ScopeResultBuilder).
/// </summary>
internal abstract class ExecutionResultProvider
{
	public abstract WorkflowComponentExecutionResult GetExecutionResult();
}
