// Lost from the tree; written from its callers (SummaryWorkflowManager, SummaryContainerWorkflowManager,
// InitialSummaryWorkflowManager).
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.Reporting
{
    /// <summary>
    /// STAND-IN: the Azure AD summary and initial report handlers (the mail report built from the
    /// changes, its recipients, XSLT pack and licence information) are lost from the tree and not
    /// rebuilt yet. The handlers made here fail every batch with a ReportingHandlerException, which
    /// the workflows' own exception handlers log as a warning ("report not delivered").
    /// </summary>
    public class ReportingHandlerFactory
    {
        public AuditDataHandler<AzureAdChange> CreateReportingHandler(
            AuditSystemCommonSettings auditSystemSettings,
            CommonSettings commonSettings,
            IAuditDataToNodeConverter<AzureAdChange> converter,
            string contextName,
            string workingDirectory,
            bool errors)
        {
            return new UnavailableReportHandler { Name = contextName };
        }

        public AuditDataHandler<AzureAdChange> CreateInitialReportingHandler(
            AzureAdSettings settings,
            IAuditDataToNodeConverter<AzureAdChange> converter,
            bool errors)
        {
            return new UnavailableReportHandler { Name = "InitialReport" };
        }

        private sealed class UnavailableReportHandler : AuditDataHandler<AzureAdChange>
        {
            public override void Process(IBookmarkBasedBatch<AzureAdChange> batch)
            {
                throw new ReportingHandlerException("Azure AD report delivery is not available in this build.", null);
            }
        }
    }
}
