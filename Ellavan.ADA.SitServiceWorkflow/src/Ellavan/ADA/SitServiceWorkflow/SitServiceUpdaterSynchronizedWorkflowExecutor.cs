/*
 * Runs one scope's data-collection and State-In-Time work under the base synchronized executor.
 * CreateWorkflow builds a new workflow from SynchronizedWorkflowFactory on each call, using the
 * stored configuration, logger and optional error file name.
 */
using Ellavan.ADA.Common;
using Ellavan.Auditing.Services.NetworkTools.ActiveDirectory;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.SitServiceWorkflow
{
	public class SitServiceUpdaterSynchronizedWorkflowExecutor : SynchronizedWorkflowExecutor
	{
		readonly ActiveDirectoryCommonSettings configuration;
		readonly ILogger logger;

		readonly string errorFileName;

		/// <summary>
		/// configuration.ScopeSettings is read in the base call, so a null configuration fails
		/// before any field is set.
		/// </summary>
		public SitServiceUpdaterSynchronizedWorkflowExecutor(
			ActiveDirectoryCommonSettings configuration, ILogger logger, string errorFileName = null)
			: base(configuration.ScopeSettings.Id, "Data collection and state-in-time")
		{
			this.configuration = configuration;
			this.logger = logger;
			this.errorFileName = errorFileName;
		}

		protected override IWorkflow CreateWorkflow()
		{
			return new SynchronizedWorkflowFactory(configuration, logger, errorFileName).BuildWorkflow();
		}
	}
}
