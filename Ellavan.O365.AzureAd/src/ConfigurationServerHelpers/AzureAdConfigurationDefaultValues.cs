/*
 * Holds default values for throttling and collected actions: a five-minute initial timeout, a zero
 * coefficient, an increase step of 5 and the two logon flags.
 */
using System;

using Ellavan.Common.Services.Time;

namespace Ellavan.O365.AzureAd.ConfigurationServerHelpers
{
    internal class AzureAdConfigurationDefaultValues
    {
        public static readonly TimeSpan InitialTimeout = TimeSpan.FromMinutes(5d);
        public const double BalanceCoefficient = 0d;

        public const int IncreaseStep = 5;
        /// <summary>
        /// Stored as a UTC file-time tick count rather than as a DateTime.
        /// </summary>
        public static readonly long LastDelayTimestamp = DateTimeFunctions.Win32FileTimeMinValue.ToFileTimeUtc();

        public const bool FailedLogons = true;
        public const bool SuccessfulLogons = false;
    }
}
