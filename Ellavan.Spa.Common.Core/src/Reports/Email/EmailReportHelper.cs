/*
 * Builds an e-mail report as a tree of IACNode values and hands it to an e-mail notification
 * client, then tells subscribers of EmailSended how the send went. SendReport and
 * SendExpiredLicenseReport both check for recipients first and then share
 * SendStoredDataAboutChanges. That method builds the title, header and address nodes and passes
 * them to a client from the factory. For the log report only, it also streams the change nodes to
 * the client in chunks and adds a per-type count summary to the header. The send result node lives
 * only until the event handlers return.
 */
namespace Ellavan.Spa.Common.Core.Reports.Email
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Threading;

	using global::Common.Logging;

	using Ellavan.AuditCore;
	using Ellavan.Interop.Interfaces;
	using Ellavan.Spa.Common.Core.Configurations.Interfaces;
	using Ellavan.Spa.Common.Core.License;
	using Ellavan.Spa.Common.Core.Logging;
	using Ellavan.Spa.Common.Data.Audit;

	public sealed partial class EmailReportHelper
	{
		private static readonly ILog LOG = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Backing field for EmailSended, changed only through the compare-exchange loops below.
		/// </summary>
		private EventHandler<SendResultEventArgs> emailSended;

		private readonly string computerName;

		private readonly ICollection<string> recipients;

		private readonly string managedObject;

		private readonly ILicenseManager licenseManager;

		private readonly IProductInfo productInfo;

		private readonly string attachmentName;

		private readonly ICreationPolicy<IEmailNotificationClient> clientFactory;

		private readonly CancellationToken cancellationToken;

		private readonly string tempDirectory;

		public event EventHandler<SendResultEventArgs> EmailSended
		{
			add
			{
				// Lock-free add: if another thread replaced the delegate between the read and the
				// exchange, CompareExchange returns that newer value and the loop combines again
				// against it.
				var prevHandler = this.emailSended;

				EventHandler<SendResultEventArgs> currHandler;

				do
				{
					currHandler = prevHandler;

					var newHandler =
						(EventHandler<SendResultEventArgs>)Delegate.Combine(currHandler, value);

					prevHandler = System.Threading.Interlocked.CompareExchange(ref this.emailSended,
																  newHandler,
																  currHandler);
				} while (prevHandler != currHandler);
			}

			remove
			{
				var prevHandler = this.emailSended;

				EventHandler<SendResultEventArgs> currHandler;

				do
				{
					currHandler = prevHandler;

					var newHandler =
						(EventHandler<SendResultEventArgs>)Delegate.Remove(currHandler, value);

					prevHandler = System.Threading.Interlocked.CompareExchange(ref this.emailSended,
																  newHandler,
																  currHandler);
				} while (prevHandler != currHandler);
			}
		}

		/// <summary>With the product's own e-mail notification client (172 TaskService).</summary>
		public EmailReportHelper(IEnumerable<string> recipients, string managedObject, string computerName,
			string tempDirectory, ILicenseManager licenseManager, IProductInfo productInfo, string attachmentName,
			CancellationToken cancellationToken)
			: this(recipients, managedObject, computerName, tempDirectory, licenseManager, productInfo, attachmentName,
				new EmailClientFactory(), cancellationToken)
		{
		}

		public EmailReportHelper(IEnumerable<string> recipients, string managedObject, string computerName,
			string tempDirectory, ILicenseManager licenseManager, IProductInfo productInfo, string attachmentName,
			ICreationPolicy<IEmailNotificationClient> clientFactory, CancellationToken cancellationToken)
		{
			// Takes a snapshot of the sequence, so later changes to the caller's collection do not
			// affect who gets the report; a null sequence makes ToList throw.
			this.recipients = recipients.ToList();
			this.managedObject = managedObject;
			this.computerName = computerName;
			this.licenseManager = licenseManager;
			this.productInfo = productInfo;
			this.attachmentName = attachmentName;
			this.clientFactory = clientFactory;
			this.cancellationToken = cancellationToken;
			this.tempDirectory = tempDirectory;
		}

		public void SendReport(ICreationPolicy<IEnumerable<IACNode>> changesFactory, bool showWorkstation, EmailReportType reportType, HashSet<LogEventLevel> logLevels)
		{
			if (changesFactory == null)
			{
				throw new ArgumentNullException(nameof(changesFactory));
			}

			// Checked before changesFactory.Create, so with no recipients nothing is created or
			// enumerated and only a warning is logged.
			if (!this.CheckRecipients())
			{
				return;
			}

			var changes = changesFactory.Create();
			this.SendStoredDataAboutChanges(LogReportTitle, reportType, GetExpectedLogSeverity(logLevels), showWorkstation, changes.AsSafeEnumerable());
		}

		private void SendStoredDataAboutChanges(string additionalTitle, EmailReportType reportType, string emailLogSeverity, bool showWorkstation, IEnumerable<IACNode> changes)
		{
			using (var client = this.clientFactory.Create())
			using (var additionalTitleNode = this.GetAdditionalTitleNode(additionalTitle))
			using (var headerNode = this.GetEmailHeaderNode(reportType, emailLogSeverity, showWorkstation))
			using (var emailsForSend = GetEmailsNode(this.recipients))
			{
				IACNode resultNode = null;

				try
				{
					LOG.InfoFormat(CultureInfo.InvariantCulture,
						"Sender started  the sending of report Type: '{0}'. Severity: '{1}'", reportType.ToString(), emailLogSeverity);

					// The first call gives the client the options before any changes are streamed;
					// the second call below passes the header again once it carries the counts
					// summary.
					client.SetEmailSendingOptions(additionalTitleNode, headerNode);

					// Only the log report streams changes; the expired-license report passes
					// another title and no changes, so its header has no "changed" summary.
					if (additionalTitle == LogReportTitle)
					{
						// The instance overload streams the changes to the client and returns
						// counts per type; the static overload turns those counts into the summary
						// node.
						var nodeInfoAboutChanges = GetChangedNodeByTypeCounts(this.GetChangedNodeByTypeCounts(client, changes));
						headerNode.AddChild(nodeInfoAboutChanges);
						client.SetEmailSendingOptions(additionalTitleNode, headerNode);
					}

					client.AddEmails(emailsForSend);
					client.Send(out resultNode);

					// Handlers run synchronously here, before finally disposes resultNode, so they
					// must not keep the node after they return.
					this.OnEmailSended(new SendResultEventArgs(resultNode, this.recipients));
				}
				catch (Hrx hr)
				{
					// Failures of this type are reported to subscribers instead of being rethrown,
					// so SendReport returns normally.
					this.OnEmailSended(new SendResultEventArgs(hr, this.recipients));
				}
				catch (OperationCanceledException)
				{
					// Cancellation is rethrown without the warning that the general catch below
					// logs.
					throw;
				}
				catch (Exception ex)
				{
					LOG.Warn("The report could not be send", ex);
					throw;
				}
				finally
				{
					if (resultNode != null)
					{
						resultNode.Dispose();
					}
				}
			}
		}

		private IACNode GetAdditionalTitleNode(string additionalTitle)
		{
			var node = ACNodeFactory.CreateNode("emailTitle");

			node.SetAttribute("collectorName", this.productInfo.CollectorId);
			node.SetAttribute("emailTitle", additionalTitle);
			node.SetAttribute("managedObject", this.managedObject);
			node.SetAttribute("tempDirectory", this.tempDirectory);

			return node;
		}

		private IACNode GetEmailHeaderNode(EmailReportType reportType, string emailLogSeverity, bool showWorkstation)
		{
			var node = ACNodeFactory.CreateNode("emailHeader");

			node.SetAttribute("reportName", GetReportName(this.productInfo));
			node.SetAttribute("gridName", this.attachmentName);
			// The report type is treated as flags: Alerts|AuditLogEntries sets both attributes
			// true, and default(EmailReportType) sets both false.
			node.SetAttribute("isAuditLogEntries", (reportType & EmailReportType.AuditLogEntries) != 0);
			node.SetAttribute("isAlerts", (reportType & EmailReportType.Alerts) != 0);
			node.SetAttribute("isAttachCheck", false);
			node.SetAttribute("logLevel", emailLogSeverity);


			{
				var licenseNode = ACNodeFactory.CreateNode("Auditor");
				licenseNode.SetAttribute("applicationName", this.productInfo.AppName);
				licenseNode.SetAttribute("packageCode", this.productInfo.SubProductCode);
				licenseNode.SetAttribute("workstation", showWorkstation);
				licenseNode.SetAttribute("computerName", this.computerName);

				// The license is read from the manager on every header build, so each e-mail shows
				// the current days left and compliance state.
				var licenseData = this.licenseManager.GetLicense();

				{
					var licenseInfo = ACNodeFactory.CreateNode("licenseInfo");
					licenseInfo.SetAttribute("licType", licenseData.LicenseType);
					licenseInfo.SetAttribute("daysLeft", licenseData.DaysLeft);
					licenseInfo.SetAttribute("outOfComplience", licenseData.IsOutOfComplience);
					licenseNode.AddChild(licenseInfo);
				}

				node.AddChild(licenseNode);
			}

			return node;
		}

		private static IACNode GetChangedNodeByTypeCounts(IDictionary<AuditChangeType, int> changedCounts)
		{
			var baseChangedNode = ACNodeFactory.CreateNode("changed");

			{
				var changesByTypeGroup = ACNodeFactory.CreateNode("ChangesByType");
				baseChangedNode.AddChild(changesByTypeGroup);

				// Every non-Unknown type is present with at least 0, so the summary lists zero
				// counts too.
				foreach (var pair in changedCounts)
				{
					var nodeByType = ACNodeFactory.CreateNode(null, "ChangesByType");
					nodeByType.SetAttribute("type", pair.Key.ToString());
					nodeByType.SetAttribute("count", pair.Value);
					changesByTypeGroup.AddChild(nodeByType);
				}
			}

			return baseChangedNode;
		}

		private static IACNode GetEmailsNode(IEnumerable<string> emails)
		{
			var node = ACNodeFactory.CreateNode("emailsForSend");

			foreach (var email in emails)
			{
				// Each child gets a fresh GUID name, so duplicate addresses still become separate
				// children.
				var child = ACNodeFactory.CreateNode(Guid.NewGuid().ToString());
				child.SetAttribute("emailForSend", true);
				child.SetAttribute("emailText", email);
				node.AddChild(child);
			}

			return node;
		}

		private IDictionary<AuditChangeType, int> GetChangedNodeByTypeCounts(IEmailNotificationClient client, IEnumerable<IACNode> changes)
		{
			// Unknown is left out of the keys, so a node whose changeType is Unknown, missing
			// (read as 0) or not a defined type is passed on but not counted.
			var allTypes = Enum.GetValues(typeof(AuditChangeType))
								 .Cast<AuditChangeType>()
								 .Where(val => val != AuditChangeType.Unknown);
			var counts = allTypes.ToDictionary(val => val, val => 0);

			// Size of the batches handed to the client; each batch lives under its own "changed"
			// node.
			var maxChangesPerProcessingChunk = client.MaxChangesPerProcessingChunk();

			uint processed = 0;
			var baseChangedNode = ACNodeFactory.CreateNode("changed");
			try
			{
				foreach (var node in changes)
				{
					this.cancellationToken.ThrowIfCancellationRequested();

					baseChangedNode.AddChild(node);
					processed++;

					var changeType = (AuditChangeType)node.GetAttributeInt32("changeType", 0);
					if (counts.ContainsKey(changeType))
					{
						counts[changeType]++;
					}
					// With a chunk size of 500 and 1,200 changes, nodes 1–500 and 501–1,000 are
					// flushed here, and 1,001–1,200 are sent after the loop; with exactly 1,000
					// the final send is an empty "changed" node.
					if (processed % maxChangesPerProcessingChunk == 0)
					{
						client.AddChanges(baseChangedNode);

						// dispose previous base changed node (all its children will be disposed)
						baseChangedNode.Dispose();

						// create new base changed node
						baseChangedNode = ACNodeFactory.CreateNode("changed");
					}
				}

				// A deep copy is sent so the finally block can dispose the original together with
				// the last chunk's children.
				client.AddChanges(baseChangedNode.CloneNode(true));
			}
			finally
			{
				baseChangedNode.Dispose();
			}

			return counts;
		}

		/// <summary>
		/// Отправка письма с информацией о том, что лицензия невалидна
		/// </summary>
		public void SendExpiredLicenseReport()
		{
			if (!this.CheckRecipients())
			{
				return;
			}

			// default(EmailReportType) clears both report-type flags; severity is INFO, no
			// workstation is shown and no changes are sent.
			this.SendStoredDataAboutChanges(this.productInfo.ProductName + @" license has expired", default(EmailReportType), LogSeverity.INFO, false, Enumerable.Empty<IACNode>());
		}

		private bool CheckRecipients()
		{
			if (this.recipients.Any())
			{
				return true;
			}

			LOG.Warn("No recipients specified for email report");
			return false;
		}

		/// <summary>
		/// Получает заголовок отчета
		/// </summary>
		/// <param name="productInfo">Информация о продукте</param>
		/// <returns>Заголовок</returns>
		private static string GetReportName(IProductInfo productInfo)
		{
			return string.Format(CultureInfo.CurrentCulture, "{0} {1} {2}", productInfo.ProductName, productInfo.AuditSystemName, "Report");
		}

		/// <summary>
		/// Осуществляет отсылку события <see cref="EmailSended"/>
		/// </summary>
		/// <param name="arg"></param>
		private void OnEmailSended(SendResultEventArgs arg)
		{
			// Reads the field once so a concurrent remove cannot null it between the check and the
			// call.
			var handler = this.emailSended;
			if (handler == null)
			{
				return;
			}
			handler(this, arg);
		}

		private static string GetExpectedLogSeverity(ISet<LogEventLevel> logLevels)
		{
			// The highest level wins: {Warn, Fatal} gives ERRORS, {Warn, Info} gives WARNINGS, and
			// an empty set gives INFO.
			if (logLevels.Contains(LogEventLevel.Error) || logLevels.Contains(LogEventLevel.Fatal))
			{
				return LogSeverity.ERRORS;
			}

			if (logLevels.Contains(LogEventLevel.Warn))
			{
				return LogSeverity.WARNINGS;
			}

			return LogSeverity.INFO;
		}
	}
}
