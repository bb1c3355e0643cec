/*
 * Sends one e-mail through an SmtpMailer. It builds a MailMessage with the given encoding and HTML
 * flag, converts the file attachments and sends the message. Send errors are logged with the
 * recipient and rethrown, and the message is disposed either way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Mime;
using System.Text;
using Common.Logging;

namespace Ellavan.Spa.Common.Core.Reports.Email
{
	public class EmailSender : IEmailSender
	{
		private static readonly ILog LOG = LogManager.GetCurrentClassLogger();

		private readonly SmtpMailer mailer;

		public EmailSender(SmtpMailer mailer)
		{
			this.mailer = mailer;
		}

		public void Send(string from, string recipient, string subjectMail, string message, bool isBodyHtml,
			Encoding encoding, params Attachment[] attachments)
		{
			var envelope = CreateMessage(from, recipient, subjectMail, message, isBodyHtml, encoding);
			try
			{
				// Each attachment is converted as it is read into a mail attachment that opens the
				// file at FileName, under a content type carrying the display name and media type.
				envelope.Attachments.Assign(attachments.Select(ConvertAttachment));
				this.mailer.Send(envelope);
			}
			catch (Exception exception)
			{
				var error = string.Format(CultureInfo.InvariantCulture,
					@"Error sending mail to '{0}'", recipient);
				LOG.Error(error, exception);
				throw;
			}
			finally
			{
				// Runs on success and failure alike, so the message and its converted attachments
				// are released even when Send throws.
				envelope.Dispose();
			}
		}

		private static System.Net.Mail.Attachment ConvertAttachment(Attachment attachment)
		{
			var fileName = attachment.FileName;
			var contentType = new ContentType();
			contentType.Name = attachment.Name;
			contentType.MediaType = attachment.MediaType;
			return new System.Net.Mail.Attachment(fileName, contentType);
		}

		private static System.Net.Mail.MailMessage CreateMessage(string from, string recipient, string subjectMail,
			string message, bool isBodyHtml, Encoding encoding)
		{
			using (var wrapper = WrappersHelper.CreateResourceWrapper(new System.Net.Mail.MailMessage(from, recipient, subjectMail, message), true))
			{
				wrapper.Get().SubjectEncoding = encoding;
				wrapper.Get().BodyEncoding = encoding;
				wrapper.Get().IsBodyHtml = isBodyHtml;
				// Detach returns the configured message to Send, which disposes it.
				return wrapper.Detach();
			}
		}
	}
}
