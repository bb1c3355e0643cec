using Ellavan.ADA.ActiveDirectory.Workflow;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.SitServiceWorkflow
{
	public class SitServiceUpdaterScopeItemExecutionManager : AdCommonScopeItemExecutionManager
	{
		/// <summary>
		/// Each scope item runs through the State-In-Time updater executor and its workflow
		/// factory.
		/// </summary>
		protected override SynchronizedExecutor CreateExecutor()
		{
			var res = new SitServiceUpdaterSynchronizedWorkflowExecutor(
				CommonSettings, EventLogger, errorFileName);
			return res;
		}
	}
}
