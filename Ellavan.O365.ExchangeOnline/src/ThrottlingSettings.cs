/*
 * Holds the throttling values that ThrottlingManager adjusts and ThrottlingSettingsLoader stores:
 * the coefficient and its step, an initial sleep, a cap on each proportional sleep, the wait
 * before a decrease and the time of the last change.
 */
namespace Ellavan.O365.ExchangeOnline
{
    using System;

    public class ThrottlingSettings
    {
        private TimeSpan initialTimeout;

        private double balanceCoefficient;

        private int maxDelayTimeMs;

        /// <summary>
        /// Milliseconds, compared with the age of LastBalanceModification.
        /// </summary>
        private int decreaseCoeffTimeout;

        /// <summary>
        /// Percentage points: dividing by 100 makes 5 change the coefficient by 0.05.
        /// </summary>
        private int increaseStep;
        
        private DateTime lastBalanceModification;

        public TimeSpan InitialTimeout { get => this.initialTimeout; set => this.initialTimeout = value; }

        public double BalanceCoefficient { get => balanceCoefficient; set => balanceCoefficient = value; }

        public int MaxDelayTimeMs { get => maxDelayTimeMs; set => maxDelayTimeMs = value; }

        public int DecreaseCoeffTimeout { get => decreaseCoeffTimeout; set => decreaseCoeffTimeout = value; }

        public int IncreaseStep { get => increaseStep; set => increaseStep = value; }

        public DateTime LastBalanceModification { get => lastBalanceModification; set => lastBalanceModification = value; }
    }
}
