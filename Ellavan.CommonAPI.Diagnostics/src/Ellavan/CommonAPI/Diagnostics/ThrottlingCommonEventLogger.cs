namespace Ellavan.CommonAPI.Diagnostics
{
    using Ellavan.Addons.Common;
    using Ellavan.CommonAPI.Interfaces;

    /// <summary>
    /// Smart event logger.
    /// When calling the <see cref="LogError"/> method,
    /// message logging depends on de abstract <see cref="INotificationManager"/> instance.
    /// </summary>
    public class ThrottlingCommonEventLogger : IThrottlingCommonEventLogger, IEventLogger
    {
        private readonly IEventLogger _eventLogger;
        private readonly INotificationManager _notificationManager;
        private readonly SmartEventLogger _smartEventLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThrottlingCommonEventLogger"/> class.
        /// </summary>
        /// <param name="eventLogger">Common event logger.</param>
        /// <param name="notificationManager">Notification manager.</param>
        public ThrottlingCommonEventLogger(IEventLogger eventLogger, INotificationManager notificationManager)
        {
            // Not checked here; SmartEventLogger throws on a null eventLogger, and a null manager
            // fails only when LogThrottlingError runs.
            this._eventLogger = eventLogger;
            this._notificationManager = notificationManager;
            this._smartEventLogger = new SmartEventLogger(this.Logger, this.Manager);
        }

        private IEventLogger Logger => this._eventLogger;

        private INotificationManager Manager => this._notificationManager;

        private SmartEventLogger SmartLogger => this._smartEventLogger;

        /// <summary>
        ///  Writes message to event-log about agent errors based on Notification manager settings.
        /// </summary>
        /// <param name="errorMessage">Message to write.</param>
        public void LogThrottlingError(string errorMessage)
        {
            // Runs under a named global wait handle, so several processes do not interleave the
            // read-check-write of the notifications file.
            SynchronizationHelper.SynchronousRun(() => this.SmartLogger.LogError(errorMessage), SynchronizationHelper.CreateGlobalWaitHandleName("Agent.Logging"), false);
        }

        /// <inheritdoc/>
        public void LogError(string errorMessage)
        {
            // Not throttled; only LogThrottlingError passes through the notification manager.
            this.Logger.LogError(errorMessage);
        }

        /// <inheritdoc/>
        public void LogFailedCreateDataSource(string errorMessage)
        {
            this.Logger.LogFailedCreateDataSource(errorMessage);
        }

        /// <inheritdoc/>
        public void LogServiceFailedToStart(string errorMessage)
        {
            this.Logger.LogServiceFailedToStart(errorMessage);
        }

        /// <inheritdoc/>
        public void LogServiceStart()
        {
            this.Logger.LogServiceStart();
        }

        /// <inheritdoc/>
        public void LogServiceStopped()
        {
            this.Logger.LogServiceStopped();
        }
    }
}
