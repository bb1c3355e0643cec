// Added: the member of ResultStatusLogger its callers use (StatusActionFactory, StatusChangeHandler),
// lost from the tree: the logger's records become the item's result, as WorkflowResultBuilder makes
// it, and the result is handed to SetResultStatus.
using System.Linq;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.ComponentStatus;

namespace Ellavan.ADA.Workflow
{
    public partial class ResultStatusLogger
    {
        /// <summary>
        /// Error records fail the item when _treatErrorAsFailed is set, else they warn; a failed
        /// subtask fails the item.
        /// </summary>
        public void LogResultStatus(ILoggerReader logger)
        {
            WorkflowComponentExecutionResult result = WorkflowResultBuilder.BuildResult(logger.GetRecords().ToList(), false);
            if (!_treatErrorAsFailed && result.Status == WorkflowComponentStatus.Fail)
                result.Status = WorkflowComponentStatus.Warning;
            if (_subtasksStatusLoader != null && _subtasksStatusLoader.LoadStatuses().Values.Any(s => s.State == ComponentExecutionState.Failed))
                result.Status = WorkflowComponentStatus.Fail;
            SetResultStatus(result);
        }
    }
}
