/*
 * Wraps another event logger and throttles error messages through a notification manager, while
 * service start, stop and failure entries pass straight through. For an error, the manager is
 * first asked whether the same message was already reported within its interval. Only if not is
 * the error written to the wrapped logger and then recorded, so that later repeats are held back.
 */
namespace Ellavan.CommonAPI.Diagnostics
{
    using System;
    using Ellavan.CommonAPI.Interfaces;

    /// <summary>
    /// Logger to application event log.
    /// </summary>
    public class SmartEventLogger : IEventLogger
    {
        private readonly IEventLogger _commonEventLogger;
        private readonly INotificationManager _notificationManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartEventLogger"/> class.
        /// </summary>
        /// <param name="eventLogger">Event logger instance.</param>
        /// <param name="notificationManager">Notification manager.</param>
        public SmartEventLogger(IEventLogger eventLogger, INotificationManager notificationManager)
        {
            // A null logger is rejected at construction, while the notification manager is stored
            // as given.
            this._commonEventLogger = eventLogger ?? throw new ArgumentException("eventLogger can't be null");
            this._notificationManager = notificationManager;
        }

        /// <inheritdoc/>
        public void LogError(string errorMessage)
        {
            // A repeat inside the interval is dropped entirely and written nowhere.
            if (this._notificationManager.NotificationLimitExceeded(errorMessage))
            {
                return;
            }

            // The message is logged before it is saved, so it counts as notified only after it was
            // actually written.
            this._commonEventLogger.LogError(errorMessage);
            this._notificationManager.SaveNotification(errorMessage);
        }

        /// <inheritdoc/>
        public void LogFailedCreateDataSource(string errorMessage)
        {
            this._commonEventLogger.LogFailedCreateDataSource(errorMessage);
        }

        /// <inheritdoc/>
        public void LogServiceFailedToStart(string errorMessage)
        {
            this._commonEventLogger.LogServiceFailedToStart(errorMessage);
        }

        /// <inheritdoc/>
        public void LogServiceStart()
        {
            this._commonEventLogger.LogServiceStart();
        }

        /// <inheritdoc/>
        public void LogServiceStopped()
        {
            this._commonEventLogger.LogServiceStopped();
        }
    }
}
