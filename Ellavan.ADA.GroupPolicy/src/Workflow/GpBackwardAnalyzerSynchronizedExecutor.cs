/*
 * Runs the backward Group Policy analyzer workflow through the base synchronized executor, under
 * the scope's id and the name "GP_Backward". The constructor only stores its arguments. Each call
 * to CreateWorkflow builds a new GpBackwardAnalyzerWorkflowManager and returns its workflow, so
 * the repository and remote collector settings are loaded again on every call.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Connection;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    internal class GpBackwardAnalyzerSynchronizedExecutor : SynchronizedWorkflowExecutor
    {
        private readonly ILogger logger;
        private readonly GroupPolicySettings settings;
        private readonly AdCollectorSettings adCollectorSettings;
        private readonly DataCollectionType dataCollectionType;
        private readonly ICancellationTokenSource token;
        private readonly string workflowStatusPath;
		/// <summary>
		/// workflowStatusPath may be null; the manager then builds a workflow without status and
		/// retention items.
		/// </summary>
		public GpBackwardAnalyzerSynchronizedExecutor(GroupPolicySettings settings, AdCollectorSettings adCollectorSettings, ILogger logger, DataCollectionType dataCollectionType, ICancellationTokenSource token, string workflowStatusPath = null)
            : base(settings.ScopeSettings.Id, "GP_Backward")
        {
            this.settings = settings;
            this.adCollectorSettings = adCollectorSettings;
            this.logger = logger;
            this.dataCollectionType = dataCollectionType;
            this.token = token;
            this.workflowStatusPath = workflowStatusPath;
        }

        protected override IWorkflow CreateWorkflow()
        {
            var wfManager = new GpBackwardAnalyzerWorkflowManager(settings, adCollectorSettings, logger, dataCollectionType, token, workflowStatusPath);
            return wfManager.CreateWorkflow();
        }

    }
}
