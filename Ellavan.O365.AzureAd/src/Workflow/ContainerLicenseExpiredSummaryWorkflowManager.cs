/*
 * Creates a one-step workflow that emails a license-expired summary to the checked summary report
 * recipients. The step collects license facts from LicenseManager and LicenseVerifier into report
 * metadata. It then builds a MailSender for the container's email working directory under the
 * short-term archive, initializes it and sends. Mail failures are traced rather than thrown. The
 * sender is disposed whenever it was created.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Reporting.MailNotification;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Common.Services.Net;
using Ellavan.O365.AzureAd.Reporting;
using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.O365.AzureAdResources;

namespace Ellavan.O365.AzureAd.Workflow
{
    internal class ContainerLicenseExpiredSummaryWorkflowManager : IContainerLicenseExpiredSummaryWorkflowManager
    {
        private readonly CommonSettings _commonSettings;
        private readonly AuditSystemCommonSettings _auditSystemCommonSettings;

        public ContainerLicenseExpiredSummaryWorkflowManager(AuditSystemCommonSettings auditSystemCommonSettings, CommonSettings commonSettings)
        {
            _auditSystemCommonSettings = auditSystemCommonSettings;
            _commonSettings = commonSettings;
        }

        public IWorkflow CreateLicenseExpiredWorkflow()
        {
            Ellavan.Auditing.Workflow.Workflow workflow = new Ellavan.Auditing.Workflow.Workflow(true);
            // CreateLicenseExpiredReportAction runs only when the workflow executes, not when the
            // workflow is created. The string is the work item's label.
            workflow.AddWorkItem(new ActionWorkItem(CreateLicenseExpiredReportAction, "License expired mail notification"));
            return workflow;
        }

        private void CreateLicenseExpiredReportAction()
        {
            Trace.TraceInformation(@"Generating License expired summary...");
            // Only recipients with Checked set are included. The query is deferred, so it is
            // evaluated when it is enumerated, not on this line.
            var recipients = _auditSystemCommonSettings.SummaryReportRecipients.Where(e => e.Checked).Select(e => e.Mail);

            var licenseManager = new LicenseManager(_auditSystemCommonSettings.Id);

            // These facts are gathered outside the try block, so a failure here propagates to the
            // caller instead of being traced.
            var reportMetaInfo = new ReportMetaInfo
            {
                ProductCode = CollectorResources.ProductCode,
                ProductDisplayName = SummaryResources.SummaryMailCollectorName,
                ComputerFqdn = NetworkHelper.ComputerFqdn(),
                DaysLeft = licenseManager.GetDaysLeft,
                LicenseType = licenseManager.Type,
                IsOutOfCompliance = new LicenseVerifier().IsOutOfComplianceSafe(),
                DisplayWorkstation = false
            };

            // The email working directory is found from the container id and the short-term
            // archive path.
            var repositoryContainerPathManager = new RepositoryContainerPathManager(_auditSystemCommonSettings.ContainerId, _commonSettings.AuditArchive.ShortTermArchivePath);
            // Starts as null so the finally block can tell whether the constructor succeeded.
            MailSender mailSender = null;

            try
            {
                mailSender = new MailSender(XsltPack.LaunchedReport, _auditSystemCommonSettings.ContainerId, _auditSystemCommonSettings.Id, recipients,
                repositoryContainerPathManager.GetEmailWorkingDirectory());

                // The message is initialized with the metadata, the subject template and a Success
                // collection state before it is sent.
                mailSender.Init(reportMetaInfo, SummaryResources.SummaryMailSubjectTemplate, false, CollectionState.Success);
                mailSender.Send();
            }
            catch (Exception mailException)
            {
                // The error is traced but not rethrown, so the action returns normally even when
                // the mail fails.
                Trace.TraceError(@"An error has occurred while sending a license expired notification: " + mailException.ToString());
            }
            finally
            {
                // Only a sender that was actually constructed is disposed; if its constructor
                // threw, the variable is still null.
                mailSender?.Dispose();
            }
        }
    }
}
