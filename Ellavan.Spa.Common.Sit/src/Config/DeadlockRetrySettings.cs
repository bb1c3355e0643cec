/*
 * Serializable pair of DeadlockRetryConfiguration values, one for the zero session and one for
 * historical sessions, reached through DatabaseSettings.DeadLockRetrySettings.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
    [Serializable]
    internal class DeadlockRetrySettings
    {
        public DeadlockRetryConfiguration ZeroSessionConfiguration => zeroSessionConfiguration;

        public DeadlockRetryConfiguration HistoricalSessionConfiguration => historicalSessionConfiguration;

        /// <summary>
        /// The second parameter is named p_serializableConfiguration but is stored as the
        /// historical-session configuration.
        /// </summary>
        public DeadlockRetrySettings(DeadlockRetryConfiguration p_zeroSessionConfiguration, DeadlockRetryConfiguration p_serializableConfiguration)
        {
            zeroSessionConfiguration = p_zeroSessionConfiguration;
            historicalSessionConfiguration = p_serializableConfiguration;
        }

        private readonly DeadlockRetryConfiguration zeroSessionConfiguration;
        private readonly DeadlockRetryConfiguration historicalSessionConfiguration;
    }
}
