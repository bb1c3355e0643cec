/*
 * Holds health log settings: errors are kept for 12 hours by default, errors are received with a
 * two-minute timeout, and the constructor supplies default retry settings.
 */
using System;

namespace Ellavan.O365.Spa.Core.DataClassification.Configuration
{
    public class HealthLogConfiguration
    {
        private TimeSpan _errorRetention = TimeSpan.FromHours(12);
        private TimeSpan _healthCheckInterval = TimeSpan.FromMinutes(2);
        private RetryConfiguration _retryConfiguration;

        public HealthLogConfiguration()
        {
            RetryConfiguration = new RetryConfiguration();
        }

        public TimeSpan ErrorRetention
        {
            get => _errorRetention;
            set => _errorRetention = value;
        }

        /// <summary>
        /// Backed by the field named _healthCheckInterval, so that field and this timeout are one
        /// value.
        /// </summary>
        public TimeSpan ReceiveErrorsTimeout
        {
            get => _healthCheckInterval;
            set => _healthCheckInterval = value;
        }

        public RetryConfiguration RetryConfiguration
        {
            get => _retryConfiguration;
            set => _retryConfiguration = value;
        }
    }
}
