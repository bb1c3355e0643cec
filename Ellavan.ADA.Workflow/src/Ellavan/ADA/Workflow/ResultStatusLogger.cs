using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// Logger for logging execution status of a scope or a workitem (log file and UI).
    /// </summary>
    public partial class ResultStatusLogger
    {
        private readonly string _path;
        private readonly string _domain;
        private readonly ChangeProviderType _provider;
        private readonly ISubtasksStatusLoader _subtasksStatusLoader;
        /// <summary>
        /// When true, Error-type records count as a failure of the item rather than a warning.
        /// </summary>
        private readonly bool _treatErrorAsFailed;

        /// <param name="path">Path to the logger file.</param>
        /// <param name="domain">Domain name (present in the report info).</param>
        /// <param name="provider">Change provider name.</param>
        /// <param name="treatErrorAsFailed">A flag showing wheter the Error event type is to be considered as an item failure.</param>
        public ResultStatusLogger(string path, string domain, ChangeProviderType provider, ISubtasksStatusLoader subtasksStatusLoader = null, bool treatErrorAsFailed = true)
        {
            _path = path;
            _domain = domain;
            _provider = provider;
            _subtasksStatusLoader = subtasksStatusLoader;
            _treatErrorAsFailed = treatErrorAsFailed;
        }
        private void SetResultStatus(WorkflowComponentExecutionResult executionResult)
        {
            // The description is traced along with the status and the target path.
            Trace.TraceInformation("Setting ScopeStatusLoggerClient status. Status=" + executionResult.ToString() + ". File - " + _path);
            // A new IPC client is created per call and pointed at the given status path.
            WorkflowResultStatusManager statusManager = new IpcWorkflowResultStatusClient(_path);
            // Status and description are passed on as they are.
            statusManager.SetStatus(executionResult.Status, executionResult.Description);
        }
    }
}
