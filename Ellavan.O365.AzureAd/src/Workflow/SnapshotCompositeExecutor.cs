/*
 * Composite executor that wraps a single SnapshotWorkflowExecutor for one scope. Its own workflow
 * is an empty Workflow(true) with no work items, so all the work happens in the child. The
 * settings, collector settings, logger and optional error file name are kept only to be handed to
 * that child each time CreateExecutors runs.
 */
using System.Collections.Generic;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class SnapshotCompositeExecutor : CompositeWorkflowExecutor
    {
        private readonly AzureAdSettings _settings;
        private readonly ILogger _logger;
        private readonly string _errorFileName;
        private readonly AzureAdCollectorSettings _collectorSettings;

        public SnapshotCompositeExecutor(AzureAdSettings settings, AzureAdCollectorSettings collectorSettings,
            ILogger logger, string errorFileName = null)
            : base(settings.ScopeSettings.Id, "AzureAdSnapshotCollectorCompositeWorkflowExecutor")
        {
            _settings = settings;
            _logger = logger;
            _errorFileName = errorFileName;
            _collectorSettings = collectorSettings;
        }

        /// <summary>
        /// A new child executor is created on each call, and a null error file name is passed
        /// through unchanged.
        /// </summary>
        protected override IEnumerable<SynchronizedExecutor> CreateExecutors()
        {
            List<SynchronizedExecutor> workflows = new List<SynchronizedExecutor>();

            workflows.Add(new SnapshotWorkflowExecutor(_settings,
                    _collectorSettings, _logger, _errorFileName));


            return workflows;
        }

        protected override IWorkflow CreateWorkflow()
        {
            return new Auditing.Workflow.Workflow(true);
        }
    }
}
