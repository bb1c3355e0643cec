using System;
using System.Threading;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.DcLib.Utils
{
    /// <summary>
    /// Reader/writer lock shared by the operators of one document store: any number of readers, or
    /// one writer. With writer priority (the default) a waiting writer holds back new readers, so
    /// writers are not starved; without it readers enter whenever no writer holds the lock.
    /// Waiting ends with the token's OperationCanceledException once the token is cancelled, or
    /// with a TimeoutException after the timeout (TimeSpan.MaxValue waits without limit). The lock
    /// is not tied to a thread: the ILockInfo a call returns is what ReleaseLock takes.
    /// </summary>
    public class AsyncRwLock
    {
        private readonly object sync = new object();
        private readonly bool writerPriority;
        private int readers;
        private bool writer;
        private int waitingWriters;

        public AsyncRwLock() : this(true)
        {
        }

        public AsyncRwLock(bool writerPriority)
        {
            this.writerPriority = writerPriority;
        }

        public ILockInfo AcquireReaderLock(ICancellationToken ict)
        {
            return Acquire(LockType.Reader, TimeSpan.MaxValue, ict);
        }

        public ILockInfo AcquireWriterLock(ICancellationToken ict)
        {
            return Acquire(LockType.Writer, TimeSpan.MaxValue, ict);
        }

        public ILockInfo AcquireReaderLock(TimeSpan timeout, ICancellationToken ict)
        {
            return Acquire(LockType.Reader, timeout, ict);
        }

        public ILockInfo AcquireWriterLock(TimeSpan timeout, ICancellationToken ict)
        {
            return Acquire(LockType.Writer, timeout, ict);
        }

        public void ReleaseLock(ILockInfo lockInfo)
        {
            var held = lockInfo as LockInfo;
            if (held == null || held.Owner != this)
                throw new ArgumentException("The lock was not taken from this AsyncRwLock.", "lockInfo");

            lock (sync)
            {
                if (held.Released)
                    return;
                held.Released = true;
                if (held.LockType == LockType.Writer)
                    writer = false;
                else
                    readers--;
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// Begin/End form of AcquireReaderLock (125's TeamSearcher): completes at once (synchronously)
        /// when no writer holds or, with writer priority, waits for the lock; otherwise a pool thread
        /// waits. Abort ends a pending wait: End then throws OperationCanceledException.
        /// </summary>
        public IAsyncResult BeginAcquireReaderLock(AsyncCallback callback, object state)
        {
            var ar = new AcquireAsyncResult(this, callback, state);
            ILockInfo granted = null;
            lock (sync)
            {
                if (!(writer || (writerPriority && waitingWriters > 0)))
                {
                    readers++;
                    granted = new LockInfo(this, LockType.Reader);
                }
            }
            if (granted != null)
                ar.Complete(granted, null, true);
            else
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    ILockInfo info = null;
                    Exception error = null;
                    try { info = Acquire(LockType.Reader, TimeSpan.MaxValue, ar); }
                    catch (Exception e) { error = e; }
                    ar.Complete(info, error, false);
                });
            return ar;
        }

        public ILockInfo End(IAsyncResult asyncResult)
        {
            var ar = asyncResult as AcquireAsyncResult;
            if (ar == null || ar.Owner != this)
                throw new ArgumentException("The result was not begun on this AsyncRwLock.", "asyncResult");
            ar.AsyncWaitHandle.WaitOne();
            if (ar.Error != null)
                throw ar.Error;
            return ar.LockInfo;
        }

        public void Abort(IAsyncResult asyncResult)
        {
            var ar = asyncResult as AcquireAsyncResult;
            if (ar != null)
                ar.Cancel();
        }

        private sealed class AcquireAsyncResult : IAsyncResult, ICancellationToken
        {
            private readonly ManualResetEvent done = new ManualResetEvent(false);
            private readonly AsyncCallback callback;
            private volatile bool cancelled;

            public AcquireAsyncResult(AsyncRwLock owner, AsyncCallback callback, object state)
            {
                Owner = owner;
                this.callback = callback;
                AsyncState = state;
            }

            public AsyncRwLock Owner { get; private set; }
            public ILockInfo LockInfo { get; private set; }
            public Exception Error { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle => done;
            public bool CompletedSynchronously { get; private set; }
            public bool IsCompleted { get; private set; }

            public bool IsCancellationRequested => cancelled;
            public WaitHandle WaitHandle => done;

            public void ThrowIfCancellationRequested()
            {
                if (cancelled)
                    throw new OperationCanceledException();
            }

            public void Cancel()
            {
                cancelled = true;
            }

            public void Complete(ILockInfo info, Exception error, bool synchronously)
            {
                LockInfo = info;
                Error = error;
                CompletedSynchronously = synchronously;
                IsCompleted = true;
                done.Set();
                if (callback != null)
                    callback(this);
            }
        }

        private ILockInfo Acquire(LockType type, TimeSpan timeout, ICancellationToken ict)
        {
            DateTime deadline = timeout == TimeSpan.MaxValue ? DateTime.MaxValue : DateTime.UtcNow + timeout;
            lock (sync)
            {
                if (type == LockType.Writer)
                    waitingWriters++;
                try
                {
                    while (type == LockType.Writer ? (writer || readers > 0) : (writer || (writerPriority && waitingWriters > 0)))
                    {
                        if (ict != null)
                            ict.ThrowIfCancellationRequested();
                        if (DateTime.UtcNow >= deadline)
                            throw new TimeoutException();
                        // Short waits so that a cancelled token is seen even when no release wakes us.
                        Monitor.Wait(sync, 50);
                    }
                    if (ict != null)
                        ict.ThrowIfCancellationRequested();

                    if (type == LockType.Writer)
                        writer = true;
                    else
                        readers++;
                    return new LockInfo(this, type);
                }
                finally
                {
                    if (type == LockType.Writer)
                    {
                        waitingWriters--;
                        Monitor.PulseAll(sync);
                    }
                }
            }
        }

        private sealed class LockInfo : ILockInfo
        {
            public LockInfo(AsyncRwLock owner, LockType type)
            {
                Owner = owner;
                LockType = type;
            }

            public AsyncRwLock Owner { get; private set; }
            public LockType LockType { get; private set; }
            public bool Released { get; set; }
        }
    }
}
