/*
 * Builds a Failed result whose description is the data-source-exists pattern with its quoted
 * placeholder replaced; for scope name Sales, '%datasource_name%' becomes 'Sales'.
 */
using Ellavan.Auditing.Services;

namespace Ellavan.Auditing.Workflow
{
    public class WorkflowComponentExecutionResultHelper
    {
        public static WorkflowComponentExecutionResult CreateUnknownItemResult(string scopeName)
        {
            var result = new WorkflowComponentExecutionResult { Status = WorkflowComponentStatus.Failed };
            result.Description = ValidationMessages.Data_source_Already_Exists_pattern.Replace("'%datasource_name%'", $"'{scopeName}'");

            return result;
        }
    }
}
