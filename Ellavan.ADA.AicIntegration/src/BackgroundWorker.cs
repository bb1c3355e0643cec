using System;
using System.Diagnostics;
using System.Threading;

using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.AicIntegration
{
    /// <summary>
    /// Implements a timely action executor.
    /// </summary>
    public class BackgroundWorker : IDisposable
    {
        private readonly Thread workerThread;
        private readonly ManualResetEvent stopEvent;
        private readonly ManualResetEvent startedEvent;

        /// <summary>
        /// Volatile so the loop on the worker thread sees the flag set by Dispose without caching
        /// it.
        /// </summary>
        private volatile bool stopRequested;
        private Action action;
        private IWorkerController workerController;
        private bool waitForStart;
        private TimeSpan signalPeriod;
        /// <summary>
        /// WaitingStart throws TimeoutException if the worker thread has not signalled within this
        /// time.
        /// </summary>
        private readonly TimeSpan startTimeout = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Creates an instance of BackgroundWorker.
        /// </summary>
        /// <param name="action">An action which being performed on the repeating basis.</param>
        /// <param name="signalPeriod">The period between executions.</param>
        /// <param name="workerController">
        /// A class instance which can be used to indicate that the background worker should
        /// stop executing.
        /// </param>
        public BackgroundWorker(Action action, TimeSpan signalPeriod, IWorkerController workerController)
        {
            SignalPeriod = signalPeriod;

            WorkerController = workerController;

            Action = action;

            stopEvent = new ManualResetEvent(false);
            startedEvent = new ManualResetEvent(false);

            // The thread is named after the action's method, so a null action fails here with a
            // NullReferenceException rather than later on the worker thread.
            workerThread = new Thread(DoWork)
            {
                Name = Action.Method.Name,
                IsBackground = true
            };
        }

        private Action Action
        {
            get => action;

            set => action = value;
        }

        private IWorkerController WorkerController
        {
            get => workerController;

            set => workerController = value;
        }

        /// <summary>
        /// Gets and sets an action signal period.
        /// </summary>
        public TimeSpan SignalPeriod
        {
            get => signalPeriod;

            set => signalPeriod = value;
        }

        /// <summary>
        /// Makes the current worker to start executing the action.
        /// </summary>
        public void Start()
        {
            // A Thread can be started only once; calling Start or WaitingStart a second time
            // throws ThreadStateException.
            workerThread.Start();
        }

        /// <summary>
        /// Runs work execution and waits for start confirmation.
        /// </summary>
        public void WaitingStart()
        {
            // Must be set before the thread starts, because InitWaitStart reads it on the worker
            // thread.
            waitForStart = true;

            workerThread.Start();

            if (!startedEvent.WaitOne(startTimeout))
            {
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Releases all resources from the current object.
        /// </summary>
        public void Dispose()
        {
            // Stopping is cooperative: the flag ends the loop and the event cuts short the wait,
            // but an action already running is allowed to finish.
            stopRequested = true;

            bool _ = stopEvent.Set();
        }

        /// <summary>
        /// Waits for the work execution to stop within specified timeout.
        /// </summary>
        /// <param name="timeout">A timeout during which the method should wait until the
        /// work execution is stopped.</param>
        public void Wait(TimeSpan timeout)
        {
            if (workerThread.IsAlive)
            {
                workerThread.Join(timeout);
            }
        }

        /// <summary>
        /// Indicates whether the work is being executed now or has not been stopped yet.
        /// </summary>
        public bool IsAlive()
        {
            return workerThread.IsAlive;
        }

        /// <summary>
        /// Interrupts the work execution.
        /// </summary>
        public void Stop()
        {
            // Unlike Dispose, this aborts the thread even in the middle of the action; the
            // ThreadAbortException is logged by the catch in DoWork.
            if (workerThread.IsAlive)
            {
                workerThread.Abort();
            }
        }

        private void DoActionOnCurrentPeriod()
        {
            // The controller is asked before every run, so a false result skips that period's
            // action while the loop keeps going.
            if (WorkerController.Continue())
            {
                Action();
            }
        }

        private void DoWork()
        {
            TimeoutTracker period = null;

            try
            {
                InitWaitStart();

                while (!stopRequested)
                {
                    // The period is read each pass, so a new SignalPeriod applies from the next
                    // iteration.
                    TimeSpan timePeriod = SignalPeriod;

                    // The period is converted to whole milliseconds in an int, so periods of about
                    // 24.8 days or more overflow.
                    period = new TimeoutTracker((int)timePeriod.TotalMilliseconds);

                    period.Start();

                    DoActionOnCurrentPeriod();

                    // Waits only for what is left of the period after the action ran; for example,
                    // a 60 s period with a 45 s action waits 15 s. The stop event ends the wait
                    // early.
                    stopEvent.WaitOne(period.RemainingMilliseconds);
                }
            }
            catch (Exception e)
            {
                // Any exception from the action ends the worker for good; it is not restarted.
                Trace.TraceError("BackgroundWorker thread was finished due to error:{0}", e);
            }
        }

        private void InitWaitStart()
        {
            if (waitForStart)
            {
                bool _ = startedEvent.Set();
            }
        }
    }
}
