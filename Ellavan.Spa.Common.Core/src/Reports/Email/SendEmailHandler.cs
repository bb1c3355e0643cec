/*
 * Handles EmailSended results by writing per-recipient send errors to a log data set. A result
 * node is read by its connectionState attribute. An error is recorded once for each recipient with
 * its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;


namespace Ellavan.Spa.Common.Core.Reports.Email
{
	public class SendEmailHandler
	{
		private static readonly ILog LOG = LogManager.GetCurrentClassLogger();
		private readonly IDataSetWriter<LogEventInfo> logWriter;
		private readonly IEmailSenderLogEventFactory logEventFactory;

		public SendEmailHandler(IEmailSenderLogEventFactory logEventFactory, IDataSetWriter<LogEventInfo> logWriter)
		{
			if (logWriter == null)
			{
				throw new ArgumentNullException(nameof(logWriter));
			}
			this.logEventFactory = logEventFactory;
			this.logWriter = logWriter;
		}

		public void OnEmailSended(object sender, SendResultEventArgs args)
		{
			if (args == null)
			{
				throw new ArgumentNullException(nameof(args));
			}

			if (args.HasResult)
			{
				// HasResult picks the branch, so one event never records both a result and an
				// error.
				this.OnEmailSendedSuccess(args.ResultNode, args.Recipients);
			}
			else
			{
				this.OnEmailSendedException(args.Error, args.Recipients);
			}
		}

		private void OnEmailSendedSuccess(IACNode nodeSmtpOperationResults, IEnumerable<string> recipients)
		{
			// A missing attribute reads as an empty string, which matches no branch below, so
			// nothing is logged or written for it or for any other unrecognised state.
			var connState = nodeSmtpOperationResults.GetAttributeString("connectionState", string.Empty);

			if (connState == "success")
			{
				LOG.Info("Email with the report successfully passed to the Email Sender Service");
				return;
			}

			if (connState == "partially_sent")
			{
				LOG.Warn("Email has been sent to DL, some emails were not accepted by DL");

				// The delivery list reports no per-address detail here, so every recipient gets
				// the same error text.
				foreach (var recipient in recipients)
				{
					var sentToEmail = recipient;

					this.logWriter.LogEvent(this.logEventFactory.GetSendEmailError(sentToEmail,
																										   "Email has been sent to DL, some emails were not accepted by DL"));
				}

				return;
			}

			if (connState == "undefined")
			{
				LOG.WarnFormat(
					"Failed to send email, SMTP server unavailable.{0}{1}",
					Environment.NewLine,
					nodeSmtpOperationResults.ToStringPresentation(true));
				var checkChildByName = nodeSmtpOperationResults.CheckChildByName("failedSendToEmailsWithDestructedErrors");

				if (checkChildByName != null)
				{
					// Отмечены конкретные ошибки, выводим в лог

					if (checkChildByName.AttributesDict.Count > 0)
					{
						// Each attribute name is paired with its text, and entries with empty text
						// are dropped.
						var dic = checkChildByName
										.AttributesDict
										.ToDictionary(p => p.Key, p => p.Value.GetString())
										.Where(kvp => kvp.Value != string.Empty);

						foreach (var kvp in dic)
						{
							this.logWriter.LogEvent(this.logEventFactory.GetSendEmailError(kvp.Key, kvp.Value));
						}

						return;
					}
				}

				// Fallback when no detailed errors were given: the message built from the "hr"
				// attribute is recorded against each recipient.
				var error =
					new Hrx(nodeSmtpOperationResults.GetAttributeInt32("hr"));
				var errorText = error.Message;

				foreach (var recipient in recipients)
				{
					var sentToEmail = recipient;
					this.logWriter.LogEvent(this.logEventFactory.GetSendEmailError(sentToEmail, errorText));
				}
			}
		}

		private void OnEmailSendedException(Hrx exc, IEnumerable<string> recipients)
		{
			var sentToEmail = string.Empty;
			LOG.WarnFormat("Failed to send email with Exception: ", exc);

			// Writes one error event per recipient with the exception's message; with no
			// recipients only the warning is logged.
			foreach (var recipient in recipients)
			{
				sentToEmail = recipient;
				this.logWriter.LogEvent(this.logEventFactory.GetSendEmailError(sentToEmail, exc.Message));
			}
		}
	}
}
