/*
 * Runs event collection as a synchronized workflow keyed by the scope's Id and the name
 * "EventCollect". The constructor only stores its arguments. Each CreateWorkflow call builds a new
 * EventWorkflowManager from them, so every workflow gets its own repository and audit-task
 * cancellation source while sharing the passed finishing token.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Workflow.Common
{
    public class EventWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private readonly ActiveDirectoryCommonSettings assets;
        private readonly ILogger logger;
        private readonly DcOptionsContainer options;
        private readonly bool withAutoAudit;
        private readonly bool asyncRun;
        private readonly CancellationTokenSource cancellationToken;
        private readonly string errorFileName;

        public EventWorkflowExecutor(
            ActiveDirectoryCommonSettings configuration, 
            DcOptionsContainer options, 
            ILogger logger, 
            bool withAutoAudit, 
            bool asyncRun,
            CancellationTokenSource cancellationToken = null,
            string errorFileName = null)
            : base(configuration.ScopeSettings.Id, "EventCollect")
        {
            assets = configuration;
            this.options = options;
            this.logger = logger;
            this.withAutoAudit = withAutoAudit;
            this.asyncRun = asyncRun;
            this.cancellationToken = cancellationToken;
            this.errorFileName = errorFileName;
        }

        protected override IWorkflow CreateWorkflow()
        {
            return new EventWorkflowManager(
                assets, options, logger, withAutoAudit, asyncRun, cancellationToken, errorFileName).CreateWorkflow();
        }
    }
}
