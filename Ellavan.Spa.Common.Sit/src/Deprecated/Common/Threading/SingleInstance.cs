using System;
using System.Threading;
using Ellavan.Common.AzureApiHelper.Common.Services.Threading;

namespace Ellavan.Spa.Common.Sit.Deprecated.Common.Threading
{
    /// <summary>
    /// Provides a helper class for ensuring only one instance of the same task executes within the process at the same time.
    /// </summary>
    /// <remarks>
    /// Task can be started in different processes at the same time.
    /// </remarks>
    public class SingleInstance : IDisposable
    {
        /// <summary>
        /// Created lazily on first access to WaitHandle.
        /// </summary>
        private Mutex mutex;
        /// <summary>
        /// Records whether this instance holds the mutex, so Dispose releases it only when it was
        /// acquired here.
        /// </summary>
        private Boolean isMakeSingleInstance;
        private Boolean disposed;
        private String instanceId;

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleInstance"/> class.
        /// </summary>
        /// <param name="instanceId">The identifier representing a task to ensure only one instance of the same task executes within the process at the same time.</param>
        public SingleInstance(String instanceId)
        {
            SetInstanceId(instanceId);
        }

        /// <summary>
        /// Gets the identifier representing a task
        /// </summary>
        /// <remarks>
        /// The identifier representing a task.
        /// </remarks>
        public String InstanceId
        {
            get { return this.instanceId; }
        }

        private void SetInstanceId(String _instanceId)
        {
            instanceId = _instanceId;
        }

        /// <summary>
        /// Gets a <see cref="WaitHandle"/> representing a kind of lock.
        /// </summary>
        /// <remarks>
        /// if the <see cref="SingleInstance"/> ensures that it is the only current instance of the same task,
        /// the lock is succussfully acquired on the <see cref="WaitHandle"/>.
        /// Otherwise the acquisition is not possible.
        /// </remarks>
        public WaitHandle WaitHandle
        {
            get
            {
                ThrowIfDisposed();
                // The mutex name comes from InstanceId, so every SingleInstance with the same id
                // shares one lock. It is created once and then reused.
                return this.mutex ?? (this.mutex = SynchronizationHelper.CreateAllowEveryoneMutex(string.Format(SynchUtils.InstanceMutexFormat, InstanceId)));
            }
        }

        private void ThrowIfDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);
        }


        /// <summary>
        /// Attempts to ensure only one instance of the same task executes within the process at the same time by acquiring the lock.
        /// </summary>
        /// <param name="timeout">The number of milliseconds to wait, or <see cref="Timeout.Infinite"/> (-1) to wait indefinitely.</param>
        /// <returns><strong>True</strong> if the current instance receives a signal, meaning that the current thread has been the only one wich acquired in the lock
        /// <para><strong>False</strong> if the current thread did not receive a signal within the specified time interval. The lock is not acquired and other thread can be the only one which acquire the lock</para>
        /// </returns>
        /// <exception cref="ArgumentException">The number of milliseconds is negative and it is not equal to <see cref="Timeout.Infinite"/>.</exception>
        public Boolean TryMakeSingleInstance(Int32 millisecondsTimeout)
        {
            // -1 ms becomes a TimeSpan of -1 ms, which equals Timeout.InfiniteTimeSpan, so the
            // wait is unbounded.
            return TryMakeSingleInstance(TimeSpan.FromMilliseconds(millisecondsTimeout));
        }


        /// <summary>
        /// Attempts to ensure only one instance of the same task executes within the process at the same time by acquiring the lock.
        /// </summary>
        /// <param name="timeout">The interval to wait, or <see cref="Timeout.InfiniteTimeSpan"/> (-1) to wait indefinitely.</param>
        /// <returns><strong>True</strong> if the current instance receives a signal, meaning that the current thread has been the only one wich acquired in the lock
        /// <para><strong>False</strong> if the current thread did not receive a signal within the specified time interval. The lock is not acquired and other thread can be the only one which acquire the lock</para>
        /// </returns>
        /// <exception cref="ArgumentException">The value of timeout is negative and is not equal to <see cref="Timeout.InfiniteTimeSpan"/>
        /// <para>-or-</para>
        /// the value of timeout is greater than MaxValue.</exception>
        public Boolean TryMakeSingleInstance(TimeSpan timeout)
        {
            ThrowIfDisposed();
            // The outcome is stored for Dispose. A later call overwrites it, including with false.
            this.isMakeSingleInstance = WaitHandle.WaitOneAbandonSafe(timeout);
            return this.isMakeSingleInstance;
        }

        /// <summary>
        /// Ensures only one instance of the same task executes within the process at the same time by acquiring the lock.
        /// </summary>
        /// <param name="timeout">The number of milliseconds to wait, or <see cref="Timeout.Infinite"/> (-1) to wait indefinitely.</param>
        /// <exception cref="InvalidOperationException">The current thread has not be able to acquire the lock.</exception>
        /// <exception cref="ArgumentException">The number of milliseconds is negative and it is not equal to <see cref="Timeout.Infinite"/>.</exception>
        public void MakeSingleInstance(Int32 millisecondsTimeout)
        {
            MakeSingleInstance(TimeSpan.FromMilliseconds(millisecondsTimeout));
        }

        /// <summary>
        /// Ensures only one instance of the same task executes within the process at the same time by acquiring the lock.
        /// </summary>
        /// <param name="timeout">The interval to wait, or <see cref="Timeout.InfiniteTimeSpan"/> to wait indefinitely.</param>
        /// <exception cref="InvalidOperationException">The current thread has not be able to acquire the lock.</exception>
        /// <exception cref="ArgumentException">The value of timeout is negative and is not equal to <see cref="Timeout.InfiniteTimeSpan"/>
        /// <para>-or-</para>
        /// the value of timeout is greater than MaxValue.</exception>
        public void MakeSingleInstance(TimeSpan timeout)
        {
            // Same as TryMakeSingleInstance, but failure throws instead of returning false.
            if (!TryMakeSingleInstance(timeout))
            {
                throw new InvalidOperationException("Unable to perform single instance task");
            }
        }

        /// <summary>
        /// Releases all resources used by the current instance of the <see cref="SingleInstance"/> class.
        /// </summary>
        public void Dispose()
        {
            if (this.mutex != null && !disposed)
            {
                // ReleaseMutex is valid only for an owned mutex and must run on the thread that
                // acquired it.
                if (this.isMakeSingleInstance)
                {
                    this.mutex.ReleaseMutex();
                    this.isMakeSingleInstance = false;
                }
                // Closing the handle after releasing it lets another holder acquire the lock.
                this.mutex.Close();
                this.mutex = null;
            }
            // Set even when no mutex was ever created, so any later WaitHandle or
            // TryMakeSingleInstance call throws ObjectDisposedException.
            this.disposed = true;
        }
    }
}
