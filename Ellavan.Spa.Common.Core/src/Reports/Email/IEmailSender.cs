/*
 * Sends one email with sender, recipient, subject, body, an HTML flag, a text encoding and any
 * number of System.Net.Mail attachments.
 */
using System.Net.Mail;

namespace Ellavan.Spa.Common.Core.Reports.Email
{
	public interface IEmailSender
	{
        void Send(string from, string recipient, string subjectMail, string message, bool isBodyHtml, System.Text.Encoding encoding, params Attachment[] attachments);
    }
}
