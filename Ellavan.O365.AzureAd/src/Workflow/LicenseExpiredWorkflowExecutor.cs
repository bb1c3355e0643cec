/*
 * Synchronized executor that logs a license-expired warning record each time its workflow is
 * created. It then returns the one-item mail workflow built by
 * LicenseExpiredSummaryWorkflowManager.
 */
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAdResources;

namespace Ellavan.O365.AzureAd.Workflow
{
	public class LicenseExpiredWorkflowExecutor : SynchronizedWorkflowExecutor
	{
		private AzureAdSettings _settings;

		private ILogger _logger;

		public LicenseExpiredWorkflowExecutor(AzureAdSettings settings, ILogger logger)
			: base(settings.ScopeSettings.Id, "Azure License Expired Executor")
		{
			_settings = settings;
			_logger = logger;
		}

		protected override IWorkflow CreateWorkflow()
		{
			Trace.TraceInformation("Sending License expired email notification");
			// The warning is logged at workflow creation, before any mail is attempted, so it is
			// recorded even if sending later fails.
			_logger.LogRecord(new ServiceRecord(Resources.Resources.LicenseExpiredWarning, _settings.ScopeSettings.Name, Status.Warning, CollectorResources.EventSource));
			var workflowManager = new LicenseExpiredSummaryWorkflowManager(_settings, _logger);
			return workflowManager.CreateLicenseExpiredWorkflow();
		}
	}
}
