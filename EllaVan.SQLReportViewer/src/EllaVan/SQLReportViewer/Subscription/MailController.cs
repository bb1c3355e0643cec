/*
 * Sends HTML e-mail with file attachments through EllaVanLib.MailSender. Subscription SMTP
 * settings are copied field by field into the library's settings type. Any failure while the
 * message is built or sent reaches the caller as an InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using EllaVan.SubscriptionHelper;

namespace EllaVan.SQLReportViewer.Subscription
{
    /// <summary>
    /// Holds mail sender functions
    /// </summary>
    public static class MailController
    {
        /// <summary>
        /// Sends report via e-mail
        /// </summary>
        public static void SendMail(SMTPSettings smtpSettings, string sender, string body, string subject, List<string> recipients,  List<string> attachments)
        {
            // Converts the subscription SMTP settings to the EllaVanLib form and delegates.
            SendMail(ToSnapInSmtpSettings(smtpSettings), sender, body, subject, recipients, attachments);
        }
        /// <summary>
        /// Builds a UTF-8 HTML message. Duplicate recipients are removed with ordinal string
        /// equality, so addresses that differ only in case are both kept. Each attachment is opened
        /// from its file path.
        /// </summary>
        public static void SendMail(EllaVanLib.ISMTPSettings smtpSettings, string sender, string body, string subject, List<string> recipients, List<string> attachments)
        {
            // Disposing the message also disposes the attachments added to it, which releases
            // their files.
            using (MailMessage message = new MailMessage())
            {
                try
                {
                    var distinctList = recipients.Distinct().ToList();

                    EllaVanLib.MailSender mailSender = new EllaVanLib.MailSender(smtpSettings);

                    message.SubjectEncoding = Encoding.UTF8;
                    message.BodyEncoding = Encoding.UTF8;
                    message.Subject = subject;
                    message.Body = body;
                    message.IsBodyHtml = true;
                    // An address that cannot be parsed throws here and is rewrapped below. The
                    // sender comes from this argument, not from the SMTP settings.
                    message.From = new MailAddress(sender);


                    foreach (string recipient in distinctList)
                    {
                        message.To.Add(recipient);
                    }

                    foreach (string attachment in attachments)
                    {
                        message.Attachments.Add(new Attachment(attachment));
                    }

                    mailSender.SmartSendMail(message);
                }
                catch (Exception ex)
                {
                    // The outer and inner messages are joined with no separator, and the new
                    // exception does not carry the original as its inner exception.
                    string exc = ex.Message + (ex.InnerException != null ? ex.InnerException.Message : String.Empty);

                    throw new InvalidOperationException(exc);
                }
            }
        }

        private static EllaVanLib.ISMTPSettings ToSnapInSmtpSettings(SMTPSettings smtpSettings)
        {
            EllaVanLib.SMTPSettings settings = new EllaVanLib.SMTPSettings();
            settings.SmtpServer = smtpSettings.Server;
            settings.SmtpPort = smtpSettings.Port;
            // The configured sender address goes into the library's settings only; the From header
            // uses the sender argument.
            settings.SmtpUserFrom = smtpSettings.SenderAddress;
            settings.SmtpAuth = smtpSettings.UseAuthentication;
            settings.SmtpUseSSL = smtpSettings.UseSSL;
            settings.UseSSLImplicit = smtpSettings.UseSSLImplicit;
            settings.SmtpUserName = smtpSettings.UserName;
            settings.SmtpPass = smtpSettings.Password;
            return settings;
        }
    }
}
