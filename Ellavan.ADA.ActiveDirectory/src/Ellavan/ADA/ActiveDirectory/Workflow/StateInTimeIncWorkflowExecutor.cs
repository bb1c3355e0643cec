/*
 * Runs the incremental state-in-time workflow for one scope. The executor's synchronization name
 * is the state-in-time subsystem id joined with a fixed instance id. For each run it opens the
 * scope's repository in the audit archive and builds the workflow through
 * StateInTimeWorkflowFactory, passing the cancellation token and error file along.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.Repository;
using Ellavan.Auditing.Constants;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
	public class StateInTimeIncWorkflowExecutor : SynchronizedWorkflowExecutor
	{
		/// <summary>
		/// The snapshot upload helper builds its per-scope wait-handle names from this value.
		/// Changing it here changes both names together.
		/// </summary>
		public const string InstanceId = "9C6F90F8-B60B-49A4-8AD3-89C633D5CE4D";

		private CommonContainerConfiguration configuration;
		private ActiveDirectorySettings settings;
		private ILogger logger;
		private ICancellationToken cancellationToken;
		private string errorFileName;

		public StateInTimeIncWorkflowExecutor(
			CommonContainerConfiguration configuration,
			ActiveDirectorySettings settings, ILogger logger,
			ICancellationToken cancellationToken,
			string errorFileName = null)
			: base(settings.ScopeSettings.Id, SubsystemIDs.ADCollectorSIT + "." + InstanceId)
		{
			this.configuration = configuration;
			this.settings = settings;
			this.logger = logger;
			this.cancellationToken = cancellationToken;
			this.errorFileName = errorFileName;
		}

		protected override IWorkflow CreateWorkflow()
		{
			// A new repository is created for every workflow the base asks for.
			Repository repository =
				RepositoryFactory.CreateStaRepository(
					this.settings.CommonSettings.AuditArchive,
					this.settings.ScopeSettings);
			return new StateInTimeWorkflowFactory(
					this.configuration,
					this.settings,
					repository,
					this.logger,
					this.cancellationToken,
					errorFileName)
				.CreateWorkflow();
		}
	}
}
