// Written from their callers (CloudConnection, AsyncWebRequest, TokenCache): the two policies that
// run an asynchronous operation under a time limit or with retries.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Ellavan.Common.SitLib.AsyncUtil;

namespace Ellavan.O365.Spa.AzureApi
{
    /// <summary>
    /// Runs the operation and, when it has not ended within the timeout, aborts it and ends with a
    /// TimeoutException.
    /// </summary>
    internal sealed class TimeOutPolicy<T>
    {
        private readonly AsyncFunc<T> func;
        private readonly TimeSpan timeout;

        public TimeOutPolicy(AsyncFunc<T> func, TimeSpan timeout)
        {
            this.func = func;
            this.timeout = timeout;
        }

        public IAsyncResult BeginInvoke(AsyncCallback callback, object state)
        {
            return new TimeOutResult(func, timeout, callback, state);
        }

        public static T EndInvoke(IAsyncResult iar)
        {
            return AsyncResultBase<T>.End<TimeOutResult>(iar);
        }

        public static void Abort(IAsyncResult iar)
        {
            AsyncResultBase.Abort<TimeOutResult>(iar);
        }

        private sealed class TimeOutResult : AsyncResultBase<T>
        {
            private readonly AsyncFunc<T> func;
            private readonly Timer timer;
            private IAsyncResult inner;
            private int done;

            public TimeOutResult(AsyncFunc<T> func, TimeSpan timeout, AsyncCallback callback, object state)
                : base(callback, state)
            {
                this.func = func;
                timer = new Timer(_ => Stop(new TimeoutException("The operation has timed out after " + timeout + ".")));
                try
                {
                    inner = func.BeginInvoke(OnInnerEnd, null);
                }
                catch (Exception ex)
                {
                    Finish(default(T), ex, true);
                    return;
                }
                if (inner.CompletedSynchronously)
                {
                    Complete(inner, true);
                    return;
                }
                timer.Change(timeout, Timeout.InfiniteTimeSpan);
            }

            private void OnInnerEnd(IAsyncResult iar)
            {
                if (!iar.CompletedSynchronously)
                    Complete(iar, false);
            }

            private void Complete(IAsyncResult iar, bool synchronous)
            {
                T result = default(T);
                Exception error = null;
                try
                {
                    result = func.EndInvoke(iar);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                Finish(result, error, synchronous);
            }

            private void Stop(Exception reason)
            {
                if (Interlocked.Exchange(ref done, 1) != 0)
                    return;
                timer.Dispose();
                try
                {
                    if (inner != null)
                        func.Abort(inner);
                }
                catch (Exception)
                {
                }
                AsyncException = reason;
                OnComplete(false);
            }

            private void Finish(T result, Exception error, bool synchronous)
            {
                if (Interlocked.Exchange(ref done, 1) != 0)
                    return;
                timer.Dispose();
                Result = result;
                AsyncException = error;
                OnComplete(synchronous);
            }

            public override void Abort()
            {
                Stop(new OperationCanceledException());
            }
        }
    }

    /// <summary>
    /// Runs the operation again after each failure for which the error handler gives a delay and
    /// does not tell to stop; the handler is reset once the operation succeeds.
    /// </summary>
    internal sealed class RetryPolicy<T>
    {
        private readonly AsyncFunc<T> func;
        private readonly IErrorHandler errorHandler;

        public RetryPolicy(AsyncFunc<T> func, IErrorHandler errorHandler)
        {
            this.func = func;
            this.errorHandler = errorHandler;
        }

        public IAsyncResult BeginInvoke(AsyncCallback callback, object state)
        {
            return new RetryResult(this, callback, state);
        }

        public T EndInvoke(IAsyncResult iar)
        {
            return AsyncResultBase<T>.End<RetryResult>(iar);
        }

        public void Abort(IAsyncResult iar)
        {
            AsyncResultBase.Abort<RetryResult>(iar);
        }

        private sealed class RetryResult : AsyncYieldResult<T>
        {
            private readonly RetryPolicy<T> owner;

            public RetryResult(RetryPolicy<T> owner, AsyncCallback callback, object state) : base(callback, state)
            {
                this.owner = owner;
                Init();
            }

            protected override IEnumerable<object> CreateEnum()
            {
                while (true)
                {
                    IAsyncResult iar = owner.func.BeginInvoke(OnAsyncEnd, null);
                    if (WaitRequired(owner.func.Abort, iar))
                        yield return null;

                    Exception error = null;
                    try
                    {
                        Result = owner.func.EndInvoke(iar);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    if (error == null)
                    {
                        owner.errorHandler?.Reset();
                        OnComplete();
                        yield break;
                    }

                    // The handler answers true when it is time to stop retrying.
                    TimeSpan delay = TimeSpan.Zero;
                    if (aborted || owner.errorHandler == null
                        || owner.errorHandler.CheckError(AsyncResultException.UnwrapAsyncException(error), out delay))
                    {
                        ExceptionDispatchInfo.Capture(error).Throw();
                    }

                    if (delay > TimeSpan.Zero)
                    {
                        var cts = new CancellationTokenSource();
                        Task wait = Task.Delay(delay, cts.Token);
                        wait.ContinueWith(t => OnAsyncEnd(t));
                        if (WaitRequired(_ => cts.Cancel(), wait))
                            yield return null;
                        if (aborted)
                            throw new OperationCanceledException();
                    }
                }
            }
        }
    }
}
