/*
 * Base for running background work: Start and Stop check a volatile started flag and hand the real
 * work to StartTaskCore and StopTaskCore, which subclasses implement using the cancellation token
 * and threading model provided here. A second Start, or a Stop before any Start, returns without
 * doing anything.
 */
namespace Ellavan.Spa.Common.Core.Tasks
{
    using System;
    using System.Globalization;
    using System.Threading;

    public abstract class BackgroundTaskManager : IBackgroundTaskManager
    {
        private readonly CancellationToken _cancellationToken;
        private readonly IThreadingModel _threadingModel;

        private volatile bool _started;

        protected BackgroundTaskManager(CancellationToken cancellationToken)
        {
            // Each manager gets its own multithreaded model built on MonitorResourceLock, and
            // subclasses reach it through GetThreadingModel.
            _threadingModel = new MultithreadedModel<MonitorResourceLock>();
            _cancellationToken = cancellationToken;
            this._started = false;
        }

        static readonly global::Common.Logging.ILog logger = global::Common.Logging.LogManager.GetCurrentClassLogger();

        #region IBackgroundTaskManager implementation

        public void Start()
        {
            if (this._started)
            {
                return;
            }

            // start background tasks
            StartTaskCore();
            // The flag is set only after StartTaskCore returns, so if that call throws, the
            // manager stays stopped and a later Start tries again.
            _started = true;
        }

        public bool IsStarted()
        {
            return this._started;
        }

        public void Stop(TimeSpan timeout)
        {
            if (!this._started)
            {
                return;
            }

            logger.DebugFormat(
                CultureInfo.InvariantCulture,
                "Timeout: {0}ms.",
                timeout.TotalMilliseconds);

            // signal the background tasks that we're trying to stop
            this.StopTaskCore(timeout);

            logger.Debug("Background tasks stopped.");

            // Cleared only after StopTaskCore returns, so a stop that throws leaves the manager
            // still marked as started.
            this._started = false;
        }
        #endregion

        protected IThreadingModel GetThreadingModel()
        {
            return _threadingModel;
        }

        protected CancellationToken CancellationToken
        {
            get
            {
                return _cancellationToken;
            }
        }

        protected abstract void StartTaskCore();

        protected abstract void StopTaskCore(TimeSpan timeout);
    }
}
