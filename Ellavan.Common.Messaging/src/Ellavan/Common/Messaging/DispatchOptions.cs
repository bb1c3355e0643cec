using System;

namespace Ellavan.Common.Messaging
{
    /// <summary>
    /// Dispatch options class
    /// </summary>
    public class DispatchOptions
    {
        /// <summary>
        /// By default, sessions idle for longer than one day are removed.
        /// </summary>
        private const double DefaultSessionExpirationTimeDays = 1;

        /// <summary>
        /// Defaults to the processor count. The dispatcher uses it as the size of its thread pool.
        /// </summary>
        private int _maxConcurrentOperations = Environment.ProcessorCount;
        private TimeSpan _sessionExpirationTime = TimeSpan.FromDays( DefaultSessionExpirationTimeDays );

        /// <summary>
        /// Gets or sets max number of concurrent operations.
        /// </summary>
        public int MaxConcurrentOperations
        {
            get
            {
                return _maxConcurrentOperations;
            }
            set
            {
                _maxConcurrentOperations = value;
            }
        }

        /// <summary>
        /// Gets or sets session expiration time.
        /// </summary>
        public TimeSpan SessionExpirationTime
        {
            get
            {
                return _sessionExpirationTime;
            }
            // Compared against each session's last access time, not its creation time.
            set
            {
                _sessionExpirationTime = value;
            }
        }
    }
}
