/*
 * Runs the group policy snapshot workflow through SynchronizedWorkflowExecutor, keyed by the scope
 * id and this class's name. The executor only keeps its constructor arguments. Each CreateWorkflow
 * call builds a new GpPolicySnapshotWorkflowManager from those arguments and returns the workflow
 * the manager builds.
 */
using Ellavan.ADA.Common;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    using Ellavan.Auditing.Workflow;

    public class GpPolicySnapshotWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private readonly GroupPolicySettings _settings;
        private readonly ILogger _logger;
        /// <summary>
        /// Optional and null by default. It is passed to the manager as its status path, where the
        /// status work item writes the scope's status.
        /// </summary>
        private readonly string errorFileName;
        private readonly DataCollectionType dataCollectionType;

        /// <summary>
        /// settings must not be null, because the base call reads settings.ScopeSettings.Id before
        /// the body runs.
        /// </summary>
        public GpPolicySnapshotWorkflowExecutor(GroupPolicySettings settings, ILogger logger, DataCollectionType dataCollectionType, string errorFileName = null)
            : base(settings.ScopeSettings.Id, nameof(GpPolicySnapshotWorkflowExecutor))
        {
            _settings = settings;
            _logger = logger;
            this.errorFileName = errorFileName;
            this.dataCollectionType = dataCollectionType;
        }

        protected override IWorkflow CreateWorkflow()
        {
            var manager = new GpPolicySnapshotWorkflowManager(_settings, errorFileName, _logger, dataCollectionType);
            var result = manager.CreateWorkflow();
            return result;
        }
    }
}
