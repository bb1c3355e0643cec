// Lost from the tree; written from its caller (SummaryContainerWorkflow) and its one
// implementation, ContainerLicenseExpiredSummaryWorkflowManager.
using Ellavan.Auditing.Workflow;

namespace Ellavan.O365.AzureAd.Workflow
{
    internal interface IContainerLicenseExpiredSummaryWorkflowManager
    {
        IWorkflow CreateLicenseExpiredWorkflow();
    }
}
