/*
 * Blocks the calling thread for a random whole number of minutes below two hours. Random.Next
 * excludes its upper bound, so the delay ranges from 0 to 119 minutes; the largest, 7,140,000 ms,
 * fits in an int.
 */
using System;
using System.Threading;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services
{
    internal sealed class StartDelayer
    {
        private readonly TimeSpan _maximumStartDelayTime =
            TimeSpan.FromHours(2);

        public StartDelayer()
        {
        }

        public void Delay()
        {
            Thread.Sleep(GenerateDelayMilliseconds());
        }

        private int GenerateDelayMilliseconds()
        {
            var random = new Random();
            var maximumMinutes = (int)_maximumStartDelayTime.TotalMinutes;
            var minimumMinutes = 0;

            var delayInMilliseconds =
                TimeSpan.FromMinutes(random.Next(minimumMinutes, maximumMinutes));

            return (int)delayInMilliseconds.TotalMilliseconds;
        }
    }
}
