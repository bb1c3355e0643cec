/*
 * Builds a one-item workflow that emails a license-expired summary to the recipients marked as
 * checked in the audit system settings. The report metadata carries days left, license type, the
 * out-of-compliance flag and the computer FQDN. The scope's data path is handed to the mail
 * sender. Failures while building, initializing or sending the mail are caught and passed to the
 * Azure AD exception handler as a reporting error rather than rethrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd.Reporting;
using Ellavan.Common.Reporting.MailNotification;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.Common.Services.Net;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAdResources;

namespace Ellavan.O365.AzureAd.Workflow
{
	internal class LicenseExpiredSummaryWorkflowManager
	{
		private readonly AzureAdSettings _settings;

		private readonly ILogger _logger;

		public LicenseExpiredSummaryWorkflowManager(AzureAdSettings settings, ILogger logger)
		{
			_settings = settings;
			_logger = logger;
		}

		public IWorkflow CreateLicenseExpiredWorkflow()
		{
			var workflow = new Auditing.Workflow.Workflow();
			workflow.AddWorkItem(new ActionWorkItem(SendLicenseExpired, "Send License Expired"));
			return workflow;
		}

		private void SendLicenseExpired()
		{
			Trace.TraceInformation("Sending license expired summary workflow");
			// The query is deferred, so filtering and projection happen when the sequence is
			// enumerated, not here. Entries whose Checked flag is false are dropped.
			var recipients = _settings.AuditSystemSettings.SummaryReportRecipients.Where(e => e.Checked).Select(e => e.Mail);
			const CollectionState topEntriesCollectingStatus = CollectionState.None;
			var subject = SummaryResources.SummaryMailSubjectTemplate;
			var activeLicenseManager = new AuditCoreHelpers.LicenseHelper.LicenseManager(_settings.AuditSystemSettings.Id);
			var repositoryPathManager = new RepositoryPathManager(_settings.ScopeSettings.Id, _settings.CommonSettings.AuditArchive.ShortTermArchivePath);
			var licenseVerifier = new AuditCoreHelpers.LicenseHelper.LicenseVerifier();

			var reportMetaInfo = new ReportMetaInfo
			{
				ProductCode = CollectorResources.ProductCode,
				ProductDisplayName = SummaryResources.SummaryMailCollectorName,
				ComputerFqdn = NetworkHelper.ComputerFqdn(),
				DaysLeft = activeLicenseManager.GetDaysLeft,
				LicenseType = activeLicenseManager.Type,
				IsOutOfCompliance = licenseVerifier.IsOutOfComplianceSafe(),
				DisplayWorkstation = false
			};

			// Only the mail sender work is guarded. An exception from the license manager, path
			// manager or license verifier created above escapes this method.
			try
			{
				using (var mailSender = new Common.Reporting.MailNotification.MailSender(XsltPack.NodeInfo, _settings.AuditSystemSettings.ContainerId, _settings.AuditSystemSettings.Id, recipients, repositoryPathManager.GetDataPath()))
				{
					// Init runs before Send, and the using block disposes the sender even when
					// Send throws.
					mailSender.Init(reportMetaInfo, subject, false, topEntriesCollectingStatus);

					mailSender.Send();
				}
			}
			catch (Exception ex)
			{
				var exceptionHandler = new AzureAdExceptionHandler(_logger, _settings.ScopeSettings.Name, CollectorResources.EventSource);
				exceptionHandler.HandleError(new ReportingHandlerException("Failed to send license expired summary: " + ex.Message, ex));
			}
		}
	}
}
