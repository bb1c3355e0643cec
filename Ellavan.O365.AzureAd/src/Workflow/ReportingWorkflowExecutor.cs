/*
 * Composite executor for the reporting scope that runs four child executors: diff query,
 * Management API, Graph API logons, and real-time with summary collection. It also has its own
 * workflow holding one status work item. Each time CreateExecutors runs, collector settings are
 * loaded and the endpoint configuration is checked before any child is built.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class ReportingWorkflowExecutor : CompositeWorkflowExecutor
    {
        private readonly AzureAdSettings _settings;
        private readonly ILogger _logger;
        private readonly WorkflowResultStatusManager _statusManager;

        public ReportingWorkflowExecutor(AzureAdSettings settings, ILogger logger, WorkflowResultStatusManager statusManager)
            : base(settings.ScopeSettings.Id, "ReportingWorkflowExecutor")
        {
            _settings = settings;
            _logger = logger;
            _statusManager = statusManager;
        }

        protected override IWorkflow CreateWorkflow()
        {
            var workflow = new Auditing.Workflow.Workflow(true);
            // The logger is cast to ILoggerReader, so the logger given to the constructor must
            // also implement that interface or this cast throws InvalidCastException. The message
            // lambda reads DateTime.Now when it is invoked, not when the workflow is built.
            workflow.AddWorkItem(CompositeExecutorHelper.CreateStatusWorkItem(_statusManager, (ILoggerReader)_logger,
                () => string.Format("Configuration settings have been validated {0}", DateTime.Now)));
            return workflow;
        }

        protected override IEnumerable<SynchronizedExecutor> CreateExecutors()
        {
            return CreateExecutorsCore(_settings, _logger);
        }


        private static IEnumerable<SynchronizedExecutor> CreateExecutorsCore(AzureAdSettings settings, ILogger logger)
        {
            var collectorSettings = AzureAdCollectorSettingsManager.GetSettings(settings.ScopeSettings.Id,
                settings.CommonSettings.AuditArchive.ShortTermArchivePath);

            AzureAdEndpointValidator.CheckEndpointConfig(settings);

            return new List<SynchronizedExecutor>
            {
                new DiffQueryWorkflowExecutor(settings, collectorSettings, logger),
                new ManagementApiWorkflowExecutor(settings, collectorSettings, logger),                                                                                       
                new GraphApiLogonsWorkflowExecutor(settings, collectorSettings, logger, false),       
                new RealTimeWorkflowExecutor(settings, new RealTimeCollectionSettings(collectorSettings) { SummaryDataCollection = true }, logger),
            };
        }
    }
}
