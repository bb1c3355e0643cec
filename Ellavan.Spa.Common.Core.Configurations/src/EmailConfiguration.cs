/*
 * Carries SMTP settings for sending email: server, port, sender address, user name and password,
 * an authentication flag and two SSL flags. A default instance leaves strings null and numbers and
 * flags at their defaults.
 */
using System;

namespace Ellavan.Spa.Common.Core.Configurations.Interfaces
{
    public class EmailConfiguration
    {
        public EmailConfiguration()
        {
        }

        /// <summary>
        /// Copies all eight properties one by one. They are ints, bools or immutable strings, so
        /// later changes to either object leave the other unchanged.
        /// </summary>
        public EmailConfiguration(EmailConfiguration other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            Port = other.Port;
            Sender = other.Sender;
            SmtpAuthentication = other.SmtpAuthentication;
            SmtpServer = other.SmtpServer;
            UserName = other.UserName;
            Password = other.Password;
            UseSsl = other.UseSsl;
            UseImplicitSsl = other.UseImplicitSsl;
        }

        public int Port { get; set; }

        public string Sender { get; set; }

        public bool SmtpAuthentication { get; set; }

        public string SmtpServer { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool UseSsl { get; set; }

        public bool UseImplicitSsl { get; set; }
    }
}
