/*
 * Runs the snapshot-side state-in-time workflow for one scope, synchronized under the snapshot
 * subsystem id. Each run opens the scope's repository and asks StateInTimeWorkflowFactory for an
 * empty workflow.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.Repository;
using Ellavan.Auditing.Constants;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
	public class StateInTimeSnapWorkflowExecutor : SynchronizedWorkflowExecutor
	{
		private CommonContainerConfiguration configuration;
		private ActiveDirectorySettings settings;
		private ILogger logger;

		public StateInTimeSnapWorkflowExecutor(CommonContainerConfiguration configuration, ActiveDirectorySettings settings, ILogger logger)
			: base(settings.ScopeSettings.Id, SubsystemIDs.ADCollectorSIT_Snap)
		{
			this.configuration = configuration;
			this.settings = settings;
			this.logger = logger;
		}

		protected override IWorkflow CreateWorkflow()
		{
			Repository repository =
				RepositoryFactory.CreateStaRepository(
					this.settings.CommonSettings.AuditArchive,
					this.settings.ScopeSettings);
			// No cancellation token or error file is passed, because only CreateEmptyWorkflow is
			// called.
			return new StateInTimeWorkflowFactory(
					this.configuration,
					this.settings,
					repository,
					this.logger,
					null,
					null)
				.CreateEmptyWorkflow();
		}
	}
}
