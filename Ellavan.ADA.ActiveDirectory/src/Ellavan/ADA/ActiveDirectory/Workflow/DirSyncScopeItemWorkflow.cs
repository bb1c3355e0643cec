/*
 * Decides how a directory-sync scope item runs. It reads the scope's collector settings from the
 * short-term archive. When single-process running is on, it returns no executor. Otherwise it
 * builds a DirSyncWorkflowExecutor whose logger feeds an in-memory logger and a silenced event
 * logger together.
 */
using System;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
	public class DirSyncScopeItemWorkflow : AdCommonScopeItemExecutionManager
	{
		public DirSyncScopeItemWorkflow(Guid containerId, Guid scopeId, string errorFileName)
			: base(containerId, scopeId, errorFileName)
		{
		}

		protected override SynchronizedExecutor CreateExecutor()
		{
			var collectorSettings = new AdCollectorSettingsManager(Configuration.CommonSettings.AuditArchive.ShortTermArchivePath, Configuration.ScopeSettings.Name);

			bool inSingleProc = collectorSettings.GetSettings().RunInSingleProcess;
			// A null executor here stands for the single-process case, so callers must handle
			// null.
			if (inSingleProc)
				return null;
			else
			{
				var callbackLogger = new MemoryLogger();
				var logger = new CompositeLoger(callbackLogger, new SilencedLogger(EventLogger));

				return new DirSyncWorkflowExecutor(Configuration, Configuration.AuditSystemSettings, logger, errorFileName);
			}
		}
	}
}
