// Missing from the tree; written from its caller (WorkflowComponentExecutionResultHelper), which
// puts the quoted scope name in place of '%datasource_name%'.
namespace Ellavan.Auditing.Workflow
{
    internal static class ValidationMessages
    {
        internal static string Data_source_Already_Exists_pattern => "The data source '%datasource_name%' already exists.";
    }
}
