/*
 * Runs the real-time directory-sync workflow under a synchronized executor keyed by the scope id
 * and the "ADDirSyncCollector." name for this instance. It keeps the settings, logger and error
 * file given at construction. It passes them to RealTimeDirSyncWorkflowManager each time the base
 * asks for a workflow.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
	public class DirSyncWorkflowExecutor : SynchronizedWorkflowExecutor
	{
		private ActiveDirectoryCommonSettings _settings;
		private ILogger _logger;

		private string _errorFileName;
		private AuditSystemDirSyncCollectSettings _auditSystemSettings;

		public DirSyncWorkflowExecutor(ActiveDirectoryCommonSettings settings, AuditSystemDirSyncCollectSettings auditSystemSettings, ILogger logger, string errorFileName = null)
			: base(settings.ScopeSettings.Id, "ADDirSyncCollector." + Ellavan.Auditing.InstanceId.Id)
		{
			_settings = settings;
			_auditSystemSettings = auditSystemSettings;
			_logger = logger;
			_errorFileName = errorFileName;
		}

		protected override IWorkflow CreateWorkflow()
		{
			return new RealTimeDirSyncWorkflowManager(
				_settings,
				_auditSystemSettings,
				_logger,
				_errorFileName)
				.CreateWorkflow();
		}
	}
}
