/*
 * Holds the timeout and retry options for a cloud connection, each starting from the public
 * default constants declared here. The constructor can override only the two timeouts; a null
 * argument keeps the default. The retry count, request recreation and keep-alive flags keep their
 * defaults until set through their properties. TimeoutMilliseconds gives the timeout as a whole
 * number of milliseconds.
 */
using System;

namespace Ellavan.Common.AzureApi
{
    public class CloudConnectionSettings
    {
        public const int DefaultTimeoutMin = 30;
        public static readonly TimeSpan DefaultTimeout = new TimeSpan(0, 0, DefaultTimeoutMin, 0);

        public const int DefaultRetryTimeoutSec = 10;
        public static readonly TimeSpan DefaultRetryTimeout = new TimeSpan(0, 0, 0, DefaultRetryTimeoutSec);

        public const int DefaultRetryCount = 3;
        public const bool DefaultRecreateRequestOnRetry = true;
        public const bool DefaultRequestKeepAlive = true;

        public CloudConnectionSettings(
            TimeSpan? timeout = null,
            TimeSpan? retryTimeout = null)
        {
            // Field initializers run before this body, so the backing fields already hold the
            // defaults; these assignments replace them only when an argument was passed.
            Timeout = timeout ?? DefaultTimeout;
            RetryTimeout = retryTimeout ?? DefaultRetryTimeout;
        }

        private TimeSpan _timeout = DefaultTimeout;

        public TimeSpan Timeout
        {
            get => _timeout;
            set => _timeout = value;
        }

        /// <summary>
        /// The cast drops fractions of a millisecond, so the 30-minute default gives 1,800,000.
        /// Timeouts longer than int.MaxValue milliseconds (about 24.8 days) do not fit in the
        /// result.
        /// </summary>
        public int TimeoutMilliseconds => (int) Timeout.TotalMilliseconds;

        private TimeSpan _retryTimeout = DefaultRetryTimeout;

        public TimeSpan RetryTimeout
        {
            get => _retryTimeout;
            set => _retryTimeout = value;
        }

        private int _retryCount = DefaultRetryCount;

        public int RetryCount
        {
            get => _retryCount;
            set => _retryCount = value;
        }

        private bool _recreateRequestOnRetry = DefaultRecreateRequestOnRetry;

        public bool RecreateRequestOnRetry
        {
            get => _recreateRequestOnRetry;
            set => _recreateRequestOnRetry = value;
        }

        private bool _requestKeepAlive = DefaultRequestKeepAlive;

        public bool RequestKeepAlive
        {
            get => _requestKeepAlive;
            set => _requestKeepAlive = value;
        }
    }
}
