/*
 * Holds the configuration server node and value names for Exchange Online settings, along with the
 * defaults used when those values are absent. All names are read from CollectorResources once,
 * when each class is first used, and they are grouped by node: cloud account, non-owner mailbox
 * access settings, mailbox owners notification and throttling.
 */
using System;
using System.Management.Automation;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers
{
    internal class ExchangeOnlineConfigServerNames
    {
        #region Cloud Account Info

        /// <summary>
        /// Node holding the user name and password of the cloud account below it.
        /// </summary>
        public static readonly string CloudAccountInfo = CollectorResources.CloudAccountInfo;

        public static readonly string CloudAccountInfoUserName = CollectorResources.CloudAccountInfoUserName;

        public static readonly string CloudAccountInfoPassword = CollectorResources.CloudAccountInfoPassword;
        #endregion

        #region NombaSettings
        /// <summary>
        /// Node name and its values; the notification and throttling names below are nested regions
        /// of this one.
        /// </summary>
        public static readonly string NombaNodeName = CollectorResources.NombaNodeName;
        public static readonly string NombaEnable = CollectorResources.NombaEnable;
        public static readonly string NonOwnerSummaryAsCsv = CollectorResources.NonOwnerSummaryAsCsv;

        #region Mailbox Owners Notification
        public static readonly string MailboxOwnersNotificationNodeName = CollectorResources.MailboxOwnersNotificationNodeName;
        public static readonly string MailboxOwnersNotificationEnabled = CollectorResources.NombaEnable;
        public static readonly string NotifyOnlySelectedMailboxOwners = CollectorResources.NotifyOnlySelectedMailboxOwners;
        public static readonly string NombaNotificationSelectedMailboxOwners = CollectorResources.NombaNotificationSelectedMailboxOwners;

        #endregion

        #region Throttling Settings
        /// <summary>
        /// Names of the throttling values kept together with the time of the last applied delay.
        /// </summary>
        public static readonly string ThrottlingSettingsNodeName = CollectorResources.ThrottlingSettingsNodeName;
        public static readonly string Coefficient = CollectorResources.Coefficient;
        public static readonly string InitialTimeout = CollectorResources.InitialTimeout;
        public static readonly string IncreaseStep = CollectorResources.IncreaseStep;
        public static readonly string LastDelayTimestamp = CollectorResources.LastDelayTimestamp;
        public static readonly string MaxDelayTimeMs = CollectorResources.MaxDelayTimeMs;

        #endregion
        #endregion

    }

    /// <summary>
    /// Every notification and CSV switch defaults to off.
    /// </summary>
    internal class ExchangeOnlineConfigurationDefaultValues
    {
        public const bool NombaEnable = false;

        public const bool MailboxOwnersNotificationEnabled = false;

        public const bool NotifyOnlySelectedMailboxOwners = false;

        public const bool NonOwnerSummaryAsCsv = false;

        /// <summary>
        /// Throttling defaults: a one-minute initial timeout, a coefficient of zero and a step of
        /// 5.
        /// </summary>
        public static readonly TimeSpan InitialTimeout = TimeSpan.FromMinutes(1);
        public const double BalanceCoefficient = 0;
        public const int IncreaseStep = 5;
        /// <summary>
        /// Stored as a long file time: the Win32 minimum file-time date converted with
        /// ToFileTimeUtc, so no delay counts as having been applied yet.
        /// </summary>
        public static readonly long LastDelayTimestamp = Ellavan.Common.Services.Time.DateTimeFunctions.Win32FileTimeMinValue.ToFileTimeUtc();
    }
}
