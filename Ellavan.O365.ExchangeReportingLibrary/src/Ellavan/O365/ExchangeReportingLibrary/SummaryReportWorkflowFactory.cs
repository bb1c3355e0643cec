/*
 * Builds a workflow with one action that emails a summary report to the audit system's checked
 * summary recipients. The action fills the report header with product, host and license data. It
 * points the sender at the email working directory derived from the container id and the
 * short-term archive path, then initializes and sends. Any failure is traced and swallowed, so the
 * work item itself does not throw.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Reporting.MailNotification;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnlineResources;
using System.Diagnostics;
using System.Linq;
using System;
using Ellavan.Auditing.Workflow.Builder;
using Ellavan.AuditCoreHelpers.LicenseHelper;

namespace Ellavan.O365.ExchangeReportingLibrary
{
    internal sealed class SummaryReportWorkflowFactory
    {
        private readonly AuditSystemCommonSettings _settings;
        private readonly Ellavan.AuditCoreHelpers.ConfigurationDataModel.CommonSettings _commonSettings;

        public SummaryReportWorkflowFactory(AuditSystemCommonSettings settings, CommonSettings commonSettings)
        {
            this._settings = settings;
            this._commonSettings = commonSettings;
        }

        public IWorkflow CreateWorkflow()
        {
            var workflow = new Workflow(true); // 030's Workflow runs its items in turn
            // The action is passed as a delegate, so nothing is read or sent until the workflow
            // runs the item.
            workflow.AddWorkItem(new ActionWorkItem(this.AddSummaryEmailCollectionTask, CommonForAll.DailyEmailTask));
            return workflow;
        }

        private void AddSummaryEmailCollectionTask()
        {
            Trace.TraceInformation(CommonResources.SummaryEmailTask);
            // Deferred query, evaluated when the sender enumerates it; it is empty when no
            // recipient is checked.
            var recepients = this._settings.SummaryReportRecipients.Where(r => r.Checked).Select(r => r.Mail);

            // Days left and license type come from the license manager for this system id.
            var licenseManager = new LicenseManager(_settings.Id);
            var reportInfo = new ReportMetaInfo
            {
                ProductCode = CollectorResources.ProductCode,
                ProductDisplayName = ReportResources.GetProductName(),
                ComputerFqdn = Ellavan.Common.Services.Net.NetworkHelper.ComputerFqdn(),
                DaysLeft = licenseManager.GetDaysLeft,
                LicenseType = licenseManager.Type,
                IsOutOfCompliance = new Ellavan.AuditCoreHelpers.LicenseHelper.LicenseVerifier().IsOutOfComplianceSafe(),
                DisplayWorkstation = false
            };
            var pathManager = new RepositoryContainerPathManager(_settings.ContainerId, _commonSettings.AuditArchive.ShortTermArchivePath);

            // Declared outside the try so the finally block can dispose it when Init or Send
            // throws; it stays null if the constructor throws.
            MailSender mailNotificationSender = null;
            try
            {
                mailNotificationSender = new MailSender(Common.Reporting.MailNotification.Common.XsltPack.XsltPackAllTasksInfo,
                    _settings.ContainerId,
                    _settings.Id,
                    recepients,
                    pathManager.GetEmailWorkingDirectory());
                mailNotificationSender.Init(reportInfo, ReportResources.GetSenderText(), false, Common.Reporting.MailNotification.Common.CollectionState.Collecting);
                mailNotificationSender.Send();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the workflow continues as if the
                // task succeeded.
                System.Diagnostics.Trace.TraceError("Failed to send alert emails: " + ex.ToString());
            }
            finally
            {
                if (mailNotificationSender != null)
                    mailNotificationSender.Dispose();
            }
        }
    }
}
