/*
 * Runs OperationCore repeatedly on one background thread. After each run the thread waits up to
 * executionPeriod, or less if Force signals it or cancellation is requested, then runs again
 * unless cancelled. Start launches the thread, Stop cancels the shared token and waits up to
 * stopTimeout for the thread to signal it has finished, and Force requires a started executor. An
 * OperationCanceledException ends the thread quietly; any other exception goes to errorHandler and
 * also ends the loop.
 */
using System;
using System.Threading;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Service;
using CancellationTokenSource = Ellavan.Common.Sit.Cancellation.CancellationTokenSource;

namespace Ellavan.Common.Sit.ThreadExecutor
{
    public abstract partial class ThreadPeriodicalExecutor : IService, IDisposable
    {
        private readonly TimeSpan executionPeriod;
        private readonly TimeSpan stopTimeout;
        private readonly Action<Exception> errorHandler;
        /// <summary>
        /// Auto-reset, so several Force calls before the thread next waits collapse into a single
        /// extra run.
        /// </summary>
        private readonly AutoResetEvent updateListener;
        /// <summary>
        /// Created signaled to mean no iteration is running; the thread resets it when it starts
        /// and sets it again however it exits.
        /// </summary>
        private readonly ManualResetEvent interationFinished;
        private readonly ICancellationTokenSource cancellationTokenSource;
        private readonly ICancellationToken cancellationToken;

        private bool isDisposed;
        private bool isStarted;

        protected abstract void OperationCore(ICancellationToken cancellationToken);

        protected ThreadPeriodicalExecutor(
            TimeSpan executionPeriod,
            TimeSpan stopTimeout,
            Action<Exception> errorHandler)
        {
            this.executionPeriod = executionPeriod;
            this.stopTimeout = stopTimeout;
            this.errorHandler = Throw.IfNullElseReturn(errorHandler, nameof(errorHandler));

            updateListener = new AutoResetEvent(false);
            interationFinished = new ManualResetEvent(true);
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
            isDisposed = false;
            isStarted = false;
        }

        public void Start()
        {
            ThrowIfDisposed();
            if (isStarted)
                return;
            RunInNewThread();
            isStarted = true;
        }

        public void Force()
        {
            ThrowIfDisposed();
            ThrowIfNotStarted();
            SendForceOperationCommand();
        }

        public void Stop()
        {
            ThrowIfDisposed();
            if (!isStarted)
                return;
            RequestThreadToStopExecution();
            isStarted = false;
        }

        private void RunInNewThread()
        {
            // A background thread does not keep the process alive.
            new Thread(ThreadMethod) { IsBackground = true }.Start();
        }

        private void SendForceOperationCommand()
        {
            updateListener.Set();
        }

        private void RequestThreadToStopExecution()
        {
            cancellationTokenSource.Cancel();
            // If OperationCore ignores the token and outlasts stopTimeout, Stop returns while the
            // thread is still running.
            interationFinished.WaitOne(stopTimeout);
        }

        private void ThreadMethod()
        {
            try
            {
                interationFinished.Reset();

                // Returns at once when cancellation was requested before the thread got here.
                if (cancellationToken.IsCancellationRequested)
                    return;
                ExecutionLoop();
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                errorHandler(ex);
            }
            finally
            {
                interationFinished.Set();
            }
        }

        private void ExecutionLoop()
        {
            while (true)
            {
                // The timeout makes the period the gap between the end of one run and the start of
                // the next: with a 10 s period and a 3 s operation, runs start about 13 s apart. A
                // Force during a run leaves the event set, so the next wait returns immediately.
                WaitHandle.WaitAny(new WaitHandle[] { cancellationToken.WaitHandle, updateListener }, executionPeriod);
                if (cancellationToken.IsCancellationRequested)
                    break;

                OperationCore(cancellationToken);
            }
        }

        private void CloseResources()
        {
            cancellationTokenSource.Dispose();
            updateListener.Dispose();
            interationFinished.Dispose();
        }

        private void ThrowIfDisposed()
        {
            if (isDisposed)
                throw new ObjectDisposedException(null);
        }

        private void ThrowIfNotStarted()
        {
            if (!isStarted)
                throw new InvalidOperationException($"{nameof(ThreadPeriodicalExecutor)} hasn't been started.");
        }
    }
}
