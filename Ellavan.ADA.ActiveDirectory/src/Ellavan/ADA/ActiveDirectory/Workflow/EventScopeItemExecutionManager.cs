/*
 * Decides how an event-collection scope item runs. When single-process running is set in the
 * scope's collector settings, it returns no executor. Otherwise it loads the event-collector
 * settings and turns them into collect and reporting options with no skipping. It then asks
 * WorkflowExecutorFactory for an executor that logs to a combined in-memory and silenced event
 * logger.
 */
using System;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
using Ellavan.Auditing.Workflow;

using RegistryKeys = Ellavan.ADA.Common.Registry.RegistryKeys;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
	public class EventScopeItemExecutionManager : AdCommonScopeItemExecutionManager
	{
		public EventScopeItemExecutionManager(Guid containerId, Guid scopeId, string errorFileName)
			: base(containerId, scopeId, errorFileName)
		{
		}

		protected override SynchronizedExecutor CreateExecutor()
		{
			var collectorSettings = new AdCollectorSettingsManager(Configuration.CommonSettings.AuditArchive.ShortTermArchivePath, Configuration.ScopeSettings.Name);

			bool inSingleProc = collectorSettings.GetSettings().RunInSingleProcess;
			// Null means the item runs in single process, with no separate executor.
			if (inSingleProc)
				return null;
			else
			{
				EventCollectorSettingsManager auditCollectorSettingsManager = new EventCollectorSettingsManager(Configuration.CommonSettings.AuditArchive.ShortTermArchivePath, Configuration.ScopeSettings.Name);
				EventCollectorSettings eventCollectorSettings = auditCollectorSettingsManager.GetSettings();

				// The collect options depend on both the audit system settings and the per-scope
				// event-collector settings. A change to either one changes what the executor
				// collects.
				DcOptionsContainer options = new DcOptionsContainer(
					EventCollectOptionsFactory.GetOptions(Configuration.AuditSystemSettings, eventCollectorSettings),
					EventCollectReportingOptionsFactory.GetOptions(),
					SkipOption.None);

				var callbackLogger = new MemoryLogger();
				var logger = new CompositeLoger(callbackLogger, new SilencedLogger(EventLogger));
				
				return new WorkflowExecutorFactory().CreateWorkflowExecutor(Configuration, options, logger, errorFileName: errorFileName);
			}
		}
	}
}
