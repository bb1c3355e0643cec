namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    using System.Security;

    /// <summary>
    /// Email notifications settings.
    /// </summary>
    public class EmailNotificationsSettings
    {
        /// <summary>
        /// SMTP server.
        /// </summary>
        public string SmtpServer { get; set; }

        /// <summary>
        /// SMTP port number.
        /// </summary>
        public int PortNumber { get; set; }

        /// <summary>
        /// Email address.
        /// </summary>
        public string SenderAddress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether SMTP authentication is required.
        /// </summary>
        public bool SmtpAuthentication { get; set; }

        /// <summary>
        /// SMTP user name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// SMTP password.
        /// </summary>
        public SecureString Password { get; set; }

        /// <summary>
        /// Enable SSL/TLS.
        /// </summary>
        public bool Ssl { get; set; }

        /// <summary>
        /// Use port 465 instead of 587.
        /// </summary>
        public bool ImplicitSsl { get; set; }
    }
}
