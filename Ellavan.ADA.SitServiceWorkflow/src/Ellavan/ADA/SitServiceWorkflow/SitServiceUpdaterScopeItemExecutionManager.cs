/*
 * Supplies this workflow's executor for one scope item. It combines an in-memory logger with a
 * silenced wrapper around EventLogger and passes the error file name through.
 */
using Ellavan.ADA.ActiveDirectory.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.SitServiceWorkflow
{
	public class SitServiceUpdaterScopeItemExecutionManager : AdCommonScopeItemExecutionManager
	{
		public SitServiceUpdaterScopeItemExecutionManager(System.Guid containerId, System.Guid scopeId, string errorFileName)
			: base(containerId, scopeId, errorFileName)
		{
		}

		protected override SynchronizedExecutor CreateExecutor()
		{
			var res = new SitServiceUpdaterSynchronizedWorkflowExecutor(
				CommonSettings, new CompositeLoger(new MemoryLogger(), new SilencedLogger(EventLogger)), errorFileName);
			return res;
		}
	}
}
