/*
 * Workflow component that defers to another component, which a creator builds on each run. When
 * the creator yields none, the run counts as successful with an empty description.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Workflow.Common
{
    public class RenvatiaUpgradeWorkflowComponent : WorkflowComponent
    {
        private readonly IWorkflowComponentCreator componentCreator;
        private readonly ScopeCommonSettings itemSettings;
        private readonly CommonSettings commonSettings;
        private readonly AuditSystemCommonSettings auditSystemSettings;

        public RenvatiaUpgradeWorkflowComponent( IWorkflowComponentCreator componentCreator, ScopeCommonSettings itemSettings, CommonSettings commonSettings, AuditSystemCommonSettings auditSystemSettings )
        {
            this.componentCreator = componentCreator;
            this.itemSettings = itemSettings;
            this.commonSettings = commonSettings;
            this.auditSystemSettings = auditSystemSettings;
        }

        public override WorkflowComponentExecutionResult Run( ICancellationToken cancellationToken )
        {
            // A new component is requested on every call to Run, and its result, failures
            // included, is returned unchanged.
            var workflowComponent = this.componentCreator.Create();
            if ( workflowComponent != null )
                return workflowComponent.Run( cancellationToken );

            // Treats a missing component as success rather than failure, so callers see no error.
            return new WorkflowComponentExecutionResult
            {
                Description = string.Empty,
                Status = WorkflowComponentStatus.Succsessfull
            };
        }
    }
}
