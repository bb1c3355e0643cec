/*
 * Holds Exchange Online module options that ExchangeOnlineModuleSettingsManager reads from the
 * collector's Settings.xml. The field initializers supply the default values.
 */
using System.Xml.Serialization;

namespace Ellavan.O365.ExchangeOnline.Settings
{
    public class ExchangeOnlineModuleSettings
    {
        /// <summary>
        /// When caching this value, the settings manager replaces anything below 1 with 200.
        /// </summary>
        private int getMailboxResultSize = 200;
        /// <summary>
        /// 15 * 60 * 1000 evaluates to 900000.
        /// </summary>
        private int connectionIdleTimeout = 15 * 60 * 1000;
        private int commandExecutionRetryCount = 2;

        /// <summary>
        /// Maximum number of Mailbox objects to get from Exchange Online
        /// </summary>
        public int GetMailboxResultSize { get => getMailboxResultSize; set => getMailboxResultSize = value; }

        public int ConnectionIdleTimeout { get => connectionIdleTimeout; set => connectionIdleTimeout = value; }

        public int CommandExecutionRetryCount { get => commandExecutionRetryCount; set => commandExecutionRetryCount = value; }

        public override string ToString()
        {
            return "ExchangeOnlineModuleSettings { " +
                $"GetMailboxResultSize = {GetMailboxResultSize}; " +
                $"ConnectionIdleTimeout = {ConnectionIdleTimeout}; " +
                $"CommandExecutionRetryCount = {CommandExecutionRetryCount}";
        }
    }
}
