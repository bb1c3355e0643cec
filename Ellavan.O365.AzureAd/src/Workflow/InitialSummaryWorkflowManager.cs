/*
 * Builds the initial summary workflow as a composite of two parts. The first is a memory-buffered
 * workflow whose initial reporting handler converts AzureAdChange items to nodes without
 * origination. The second is a status work item that reports the result through the workflow
 * result status manager. Exceptions in the buffered part go to a WorkflowExceptionHandler tagged
 * with the scope name and the collector event source.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd.Reporting;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.O365.AzureAdResources;

namespace Ellavan.O365.AzureAd.Workflow
{
    class InitialSummaryWorkflowManager
    {
        private readonly AzureAdSettings _azureAdSettings;
        private readonly ILogger _logger;
        private readonly WorkflowResultStatusManager _workflowResultStatusManager;

        public InitialSummaryWorkflowManager(AzureAdSettings azureAdSettings, ILogger logger, WorkflowResultStatusManager workflowResultStatusManager)
        {
            _azureAdSettings = azureAdSettings;
            _logger = logger;
            _workflowResultStatusManager = workflowResultStatusManager;
        }

        public IWorkflow CreateWorkflow()
        {
            Trace.TraceInformation("Creating initial summary workflow for Scope {0}", _azureAdSettings.ScopeSettings.Id);
            var chw = new CompositeWorkflow();

            MemoryBufferedWorkflowBuilder<AzureAdChange> chb = new MemoryBufferedWorkflowBuilder<AzureAdChange>(null, new WorkflowExceptionHandler(_logger,
                                                                                                                                                   _azureAdSettings.ScopeSettings.Name,
                                                                                                                                                   CollectorResources.EventSource));
            var cv = new AzureADChangeToNodeConverter(_azureAdSettings.CommonSettings.Meta.ProductId, new AzureAdConverterOptions { IncludeOrigination = false });
              
            // The last argument is true when the logger already holds any Error or Warning record;
            // Any() evaluates this once, when the workflow is built. The logger must implement
            // ILoggerReader, or the cast throws InvalidCastException.
            var ihandler = new ReportingHandlerFactory().CreateInitialReportingHandler(_azureAdSettings, cv, ((ILoggerReader)_logger).GetRecords(record => record.Status == Status.Error || record.Status == Status.Warning).Select(record => record.Message).Any());

            chb.Handlers.Add(ihandler); 
            chw.AddWorkflow(chb.CreateWorkflow());

            // Added after the buffered workflow. Its finish message is produced by a lambda, so
            // the time is read when the lambda is called, not when the workflow is built.
            chw.AddWorkflow(new Ellavan.Auditing.Workflow.Workflow(CompositeExecutorHelper.CreateStatusWorkItem(_workflowResultStatusManager, (ILoggerReader)_logger, () => string.Format("Finished at {0}", DateTime.Now)), true));

            return chw;
        }
    }
}
