/*
 * Runs the Group Policy summary workflow through the synchronized executor, keyed by the scope's
 * Id, with a fixed description string passed to the base class.
 */
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
	internal class GpSummarySynchronizedExecutor : SynchronizedWorkflowExecutor
	{	
		public GpSummarySynchronizedExecutor(GroupPolicySettings settings, AdCollectorSettings adSettings, ILogger logger, string exceptionContext) : base(settings.ScopeSettings.Id, "Summary Workflow Manager for Group Policy container")
		{
			this.settings = settings;
			this.adSettings = adSettings;
			this.logger = logger;
			this.exceptionContext = exceptionContext;
		}
		

		/// <summary>
		/// Each call creates a new GpSummaryWorkflowManager from the stored values and returns its
		/// summary workflow. The manager takes exceptionContext before logger, which is the reverse
		/// of this constructor's order.
		/// </summary>
		protected override IWorkflow CreateWorkflow()
		{
			return new GpSummaryWorkflowManager(settings, adSettings, exceptionContext, logger).CreateSummaryWorkflow();
		}

		private readonly GroupPolicySettings settings;
		private readonly AdCollectorSettings adSettings;
		private readonly ILogger logger;
		private readonly string exceptionContext;
	}
}
