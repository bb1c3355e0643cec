/*
 * Defines the first Azure AD collection run as a composite executor. It loads collector settings
 * once and shares them with three synchronized executors, for diff queries, Management API
 * collection and Graph API logons. It also supplies a one-item workflow that reports status
 * through the logger.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.AzureAd.Workflow
{
	/// <summary>
	/// Composite work item container that contains init work items.
	/// </summary>
	public class InitialWorkflowExecutor : CompositeWorkflowExecutor
	{
		private readonly AzureAdSettings _settings;

		private readonly ILogger _logger;

		private readonly WorkflowResultStatusManager _statusManager;

		public InitialWorkflowExecutor(AzureAdSettings settings, ILogger logger, WorkflowResultStatusManager statusManager)
			: base(settings.ScopeSettings.Id, "Azure AD Initial Collector")
		{
			_settings = settings;
			_logger = logger;
			_statusManager = statusManager;
		}

		protected override IEnumerable<SynchronizedExecutor> CreateExecutors()
		{
			return CreateExecutorsCore(_settings, _logger);
		}

		protected override IWorkflow CreateWorkflow()
		{
			var workflow = new Auditing.Workflow.Workflow();
			// The logger is cast to ILoggerReader, so a logger without that interface throws
			// InvalidCastException here. The description lambda reads DateTime.Now each time it is
			// invoked, not once when the workflow is built.
			workflow.AddWorkItem(CompositeExecutorHelper.CreateStatusWorkItem(_statusManager, (ILoggerReader)_logger, successDescriptionProvider: () => string.Format("Operation is performing. Current time is {0}", DateTime.Now)));
			return workflow;
		}

		private static IEnumerable<SynchronizedExecutor> CreateExecutorsCore(AzureAdSettings settings, ILogger logger)
		{
			// Settings are read once per call and the same instance goes to all three executors.
			var collectorSettings = AzureAdCollectorSettingsManager.GetSettings(
				settings.ScopeSettings.Id,
				settings.CommonSettings.AuditArchive.ShortTermArchivePath);

			return new SynchronizedExecutor[]
			{
				new DiffQueryWorkflowExecutor(settings, collectorSettings, logger),
				new ManagementApiWorkflowExecutor(settings, collectorSettings, logger),
				new GraphApiLogonsWorkflowExecutor(settings, collectorSettings, logger)
			};
		}
	}
}
