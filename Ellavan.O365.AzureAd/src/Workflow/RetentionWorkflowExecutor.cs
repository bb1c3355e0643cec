/*
 * Runs SnapshotTempRetentionManager.Retention for one scope under the synchronization name
 * "RetentionWorkflowExecutor", as the single work item of a Workflow(true).
 */
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class RetentionWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private readonly AzureAdSettings _settings;

        public RetentionWorkflowExecutor(AzureAdSettings settings)
            : base(settings.ScopeSettings.Id, "RetentionWorkflowExecutor")
        {
            _settings = settings;
        }

        protected override IWorkflow CreateWorkflow()
        {
            var backOffItems = new Auditing.Workflow.Workflow(true);
            // Settings are built inside the action, so they use the stored AzureAdSettings at the
            // time the work item runs. A new manager is created on every run.
            ActionWorkItem snapshotBackOffWorkItem = new ActionWorkItem(() =>
            {

                var settings = new SnapshotTempRetentionSettings
                {
                    ScopeItemId = _settings.ScopeSettings.Id,
                    ShortTermArchivePath = _settings.CommonSettings.AuditArchive.ShortTermArchivePath
                };

                var manager = new SnapshotTempRetentionManager(settings);
                manager.Retention();
            });

            backOffItems.AddWorkItem(snapshotBackOffWorkItem);

            return backOffItems;
        }
    }
}
