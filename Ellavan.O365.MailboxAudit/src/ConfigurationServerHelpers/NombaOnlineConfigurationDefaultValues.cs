/*
 * Compile-time defaults for the Nomba online collection settings: every switch is off, at most 400
 * events are collected, the increase step is 5, the balance coefficient is 0 and the initial
 * timeout is 90 minutes.
 */
using System;

namespace Ellavan.O365.MailboxAudit.ConfigurationServerHelpers
{
    internal class NombaOnlineConfigurationDefaultValues
    {
        public const bool NombaEnable = false;
        public const bool MailboxOwnersNotificationEnabled = false;
        public const bool NotifyOnlySelectedMailboxOwners = false;
        public const bool NonOwnerSummaryAsCsv = false;
        public const bool CompressCsv = false;
        public const int MaxCollectEvents = 400;
        public const bool ExtendedLogging = false;
        public const double BalanceCoefficient = 0;
        public const int IncreaseStep = 5;
        /// <summary>
        /// This is a static readonly field rather than a const, because C# cannot declare a
        /// TimeSpan constant.
        /// </summary>
        public static readonly TimeSpan InitialTimeout = TimeSpan.FromMinutes(90);
    }
}
