/*
 * Container-level workflow for the Azure AD snapshot collector. It creates one snapshot service
 * component for each scope item that passes Validate.
 */
using Ellavan.O365.AzureServiceClient.StateInTime;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class AzureSnapshotServiceWorkflow : AzureAdContainerWorkflow
    {
        public AzureSnapshotServiceWorkflow(System.Guid containerId, System.TimeSpan waitTimeout)
            : base(containerId, Resources.TechnicalResources.AzureAdSnapshotCollectorWorkflowSubsystem, waitTimeout)
        {
        }

        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            // A scope item that fails Validate gets null instead of a component.
            if (Validate(scopeItem))
            {
                // A new settings object is made for each component instead of being shared.
                var snapshotCollectorSettings = new SnapshotCollectorSettings();
                return new SnapshotServiceWorkflowComponent(scopeItem, snapshotCollectorSettings);
            }
            return null;
        }
    }
}
