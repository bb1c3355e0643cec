// Written from its caller (141 EmailSender): the product's SMTP mailer, missing from the tree.
using System;
using System.Net.Mail;

namespace Ellavan.Spa.Common
{
    /// <summary>Sends messages through one SMTP server.</summary>
    public class SmtpMailer
    {
        private readonly string host;
        private readonly int port;

        public SmtpMailer(string host, int port)
        {
            this.host = host ?? throw new ArgumentNullException(nameof(host));
            this.port = port;
        }

        public void Send(MailMessage message)
        {
            using (var client = new SmtpClient(host, port))
                client.Send(message);
        }
    }
}
