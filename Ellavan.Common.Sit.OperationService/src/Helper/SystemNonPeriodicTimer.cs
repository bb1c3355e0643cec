using System;
using System.Timers;

namespace Ellavan.Common.Sit.OperationService.Helper
{
    /// <summary>
    /// Implementation of non-periodic timer based upon <see cref="System.Timers.Timer"/>.<br/>
    /// 
    /// Documentation is copied from <see cref="System.Timers.Timer"/> class comments to address possible confusion with
    /// used in new class names.
    /// </summary>
    internal class SystemNonPeriodicTimer : INonPeriodicTimer, IDisposable
    {
        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SystemNonPeriodicTimer()
        {
            // AutoReset false makes the underlying timer raise Elapsed once per Start.
            _timer = new Timer {AutoReset = false};
            // SetEnabled is subscribed first, so on the first elapse it runs before any handler
            // added later.
            _timer.Elapsed += SetEnabled;
            _disposed = false;
            _disposing = false;
            _nextHandler = null;
        }

        #endregion

        #region INonPeriodicTimer Members

        /// <summary>
        /// Gets or sets the interval between <see cref="INonPeriodicTimer.Start()"/>
        /// method will call and <see cref="Elapsed"/> event will be raised.<br/>
        /// 
        /// <see cref="INonPeriodicTimer.Start()"/> method must be called manually to start over timer process.
        /// </summary>
        public double Interval
        {
            get
            {
                CheckDispose();

                return _timer.Interval;
            }
            set
            {
                CheckDispose();
                // The underlying Timer requires an interval greater than zero and no larger than
                // int.MaxValue.
                if (value <= 0)
                {
                    throw new ArgumentException(
                        string.Format(Resources.Exceptions.ExceptionNumberMustBeNoLessThen, 0, value),
                        Resources.Exceptions.ArgumentException_NumberOfCalls);
                }

                if (value > int.MaxValue)
                {
                    throw new ArgumentException(
                        string.Format(Resources.Exceptions.ExceptionNumberMustBeNoGreaterThen, int.MaxValue, value),
                        Resources.Exceptions.ArgumentException_NumberOfCalls);
                }

                _timer.Interval = value;
            }
        }

        /// <summary>
        /// Performs setting new event handler for later call when timer would be started.<br/>
        /// 
        /// Note, that when you call this method previous event handler will be replaced by new one.
        /// </summary>
        /// <param name="handler">New handler to call when timer would be started.</param>
        public void SetNextHandler(ElapsedEventHandler handler)
        {
            CheckDispose();

            // A new handler allows the timer to be started again after it has elapsed.
            if (_disposing)
            {
                _disposing = false;
                _timer.Elapsed += SetEnabled;
            }
            
            // Only one caller handler is kept subscribed at a time. Without removing the previous
            // one, both would fire.
            if (_nextHandler != null)
            {
                _timer.Elapsed -= _nextHandler;
            }

            _timer.Elapsed += handler;
            _nextHandler = handler;
        }

        /// <summary>
        /// Starts the timer, notifying a designated event after the interval has elapsed.<br/>
        /// 
        /// If you call this method more than once or call several of this methods together
        /// - nothing will happened, just one event <see cref="Elapsed"/> will be raised.
        /// </summary>
        public void Start()
        {
            CheckDispose();

            // After an elapse this flag is set, and Start silently does nothing until a new
            // handler is set. Each handler therefore fires at most once.
            if (_disposing != false)
            {
                return;
            }

            // Setting Enabled again while already running does not queue a second event.
            _timer.Enabled = true;
        }

        /// <summary>
        /// Stops the raising of the <see cref="Elapsed"/> event, and thus stops the
        /// timer.
        /// </summary>
        public void Stop()
        {
            CheckDispose();

            _timer.Stop();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs disposing of all resources that are in use by the current instance of the <see cref="SystemNonPeriodicTimer"/>.
        /// </summary>
        public void Dispose()
        {
            // A repeated Dispose is a no-op. Every other member throws ObjectDisposedException
            // after disposal.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _timer.Dispose();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Prohibits further starts of the timer once it has elapsed and unsubscribes itself
        /// from the timer event.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="eventArgs">Event arguments.</param>
        private void SetEnabled(object sender, ElapsedEventArgs eventArgs)
        {
            // Runs on the timer's thread-pool callback. The flag blocks later Starts until a new
            // handler is set.
            _disposing = true;
            // Unsubscribes itself; SetNextHandler subscribes it again.
            _timer.Elapsed -= SetEnabled;
        }

        /// <summary>
        /// Performs checking whether timer already disposed or not.<br/>
        /// 
        /// In case, if object is already disposed - <see cref="ObjectDisposedException"/> will be throwed.
        /// </summary>
        private void CheckDispose()
        {
            if (!_disposed)
            {
                return;
            }

            throw new ObjectDisposedException(Resources.Exceptions.ObjectDisposedException_CanntAccess + GetType().FullName + Resources.Exceptions.ObjectDisposedException_Disposed);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Local system timer.
        /// </summary>
        private readonly Timer _timer;

        /// <summary>
        /// Notifies whether current timer was disposed or not.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Notifies whether current timer disposing or not.<br/>
        /// If timer is in the process of disposing - you shouldn't start it.
        /// </summary>
        private bool _disposing;

        /// <summary>
        /// Contains handler that must be called when <see cref="INonPeriodicTimer.Start()"/> would be called.
        /// </summary>
        private ElapsedEventHandler _nextHandler;

        #endregion
    }
}
