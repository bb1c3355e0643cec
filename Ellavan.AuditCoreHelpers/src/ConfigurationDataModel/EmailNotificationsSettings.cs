/*
 * SMTP settings for notification mail: server, port, sender, optional authentication with a
 * SecureString password, and SSL or implicit SSL flags.
 */
using System.Security;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class EmailNotificationsSettings
    {
        public string SmtpServer { get; set; }

        public int PortNumber { get; set; }

        public string SenderAddress { get; set; }

        public bool SmtpAuthentication { get; set; }

        public string UserName { get; set; }

        public SecureString Password { get; set; }

        public bool Ssl { get; set; }

        public bool ImplicitSsl { get; set; }
    }
}
