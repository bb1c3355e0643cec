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
