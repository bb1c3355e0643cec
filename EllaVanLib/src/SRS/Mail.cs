// Part of EllaVanLib, missing from the tree and written from its callers (156 MailController,
// ReportHtmlBuilder, ReportStructureValidator, ReportServerClient, subscription delivery): SMTP settings
// and the mail sender that uses them, HTML escaping and a SHA-1 text hash.
using System;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;

namespace EllaVanLib
{
    public class SMTPSettings : ISMTPSettings
    {
        public string SmtpServer { get; set; }
        public int SmtpPort { get; set; }
        public bool SmtpAuth { get; set; }
        public string SmtpUserName { get; set; }
        public string SmtpPass { get; set; }
        public bool SmtpUseSSL { get; set; }
        public bool UseSSLImplicit { get; set; }
        public string SmtpUserFrom { get; set; }
    }

    /// <summary>Sends mail through the SMTP server of its settings.</summary>
    public class MailSender
    {
        private readonly ISMTPSettings settings;

        public MailSender(ISMTPSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>Sends the message, with the server's credentials when it asks for authentication and over SSL when set.</summary>
        public void SmartSendMail(MailMessage message)
        {
            using (SmtpClient client = new SmtpClient(settings.SmtpServer, settings.SmtpPort))
            {
                client.EnableSsl = settings.SmtpUseSSL || settings.UseSSLImplicit;
                if (settings.SmtpAuth)
                    client.Credentials = new NetworkCredential(settings.SmtpUserName, settings.SmtpPass);
                else
                    client.UseDefaultCredentials = true;
                client.Send(message);
            }
        }
    }
}

namespace EllaVanLib.HTML
{
    public static class HtmlConverter
    {
        /// <summary>The text with &amp;, &lt;, &gt; and quotes written as HTML entities.</summary>
        public static string ConvertHtmlSpecialChars(string text)
        {
            return System.Web.HttpUtility.HtmlEncode(text);
        }
    }
}

namespace EllaVanLib.Crypto
{
    public static class Hash
    {
        /// <summary>The SHA-1 of the text's UTF-8 bytes, as hex.</summary>
        public static string SHA1(string text)
        {
            using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder result = new StringBuilder();
                foreach (byte b in hash)
                    result.Append(b.ToString("x2"));
                return result.ToString();
            }
        }
    }
}
