using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAdResources;

namespace Ellavan.O365.AzureAd.Workflow
{
	public class ManagementApiWorkflowExecutor : SynchronizedWorkflowExecutor
	{
		public static readonly string InstanceId = CollectorResources.MaapiAzureExchangeInstanceId;

		/// <summary>
		/// Audited system settings
		/// </summary>
		private AzureAdSettings _settings;

		/// <summary>
		/// MAAPI collector settings
		/// </summary>
		private AzureAdCollectorSettings _collectorSettings;

		/// <summary>
		/// Gets the Service Records logger 
		/// </summary>
		private ILogger _logger;

		/// <summary>
		/// Initializes a new instance of the <see cref="ManagementApiWorkflowExecutor" /> class.
		/// </summary>
		/// <param name="settings">The AD Auditing Configuration</param>
		/// <param name="collectorSettings">The collector settings.</param>
		/// <param name="logger">The logger.</param>
		public ManagementApiWorkflowExecutor(AzureAdSettings settings, AzureAdCollectorSettings collectorSettings, ILogger logger)
			: base(settings.ScopeSettings.Id, InstanceId)
		{
			_settings = settings;
			_collectorSettings = collectorSettings;
			_logger = logger;
			
		}

		/// <summary>
		/// Gets the work to be executed.
		/// </summary>
		/// <returns>
		/// The work.
		/// </returns>
		protected override IWorkflow CreateWorkflow()
		{			
			var workflow = new CompositeWorkflow();

			if (_collectorSettings.UseMsGraphApiAzureAdCollector)
			{
				workflow.AddWorkflow(Managers.MsGraphApiWorkflowManager.CreateWorkflow(_settings, _collectorSettings, _logger));
			}
			else
			{				
				workflow.AddWorkflow(ManagementApiWorkflowManager.CreateWorkflow(_settings, _collectorSettings, _logger));
			}
			return workflow;
		}

		/// <summary>
		/// A timeout waiting for the shared lock is rethrown with a fixed message, so the trace and
		/// the caller both see which resource timed out.
		/// </summary>
		protected override void EnterCore(TimeSpan timeout)
		{
			try
			{
				base.EnterCore(timeout);
			}
			catch (TimeoutException)
			{
				const string errorMessage = "Reached timeout sharing data with ADS Explorer";
				Trace.TraceError(errorMessage);
				throw new TimeoutException(errorMessage);
			}			
		}
	}
}
