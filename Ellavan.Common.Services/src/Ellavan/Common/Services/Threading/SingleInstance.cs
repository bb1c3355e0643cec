using System;
using System.Security.Principal;
using System.Threading;

namespace Ellavan.Common.Services.Threading {
    /// <summary>
    /// Provides methods to run a processing only in a single instance.
    /// </summary>
    public class SingleInstance : IDisposable {
        /// <summary>
        /// Created lazily by the WaitHandle getter and closed in Dispose; null both before first
        /// use and after disposal.
        /// </summary>
        private Mutex _singleMutex;
        /// <summary>
        /// Null until a wait is attempted; true only while this instance holds the mutex, so
        /// Dispose knows whether it must release it.
        /// </summary>
        private bool? _madeSingle;
        private bool _disposed;

        /// <summary>
        /// Initializes a class instance.
        /// </summary>
        /// <param name="instanceId">Unique ID of the SingleInstance instance.</param>
        public SingleInstance(string instanceId) {
            InstanceId = instanceId;
        }

        /// <summary>
        /// Gets the unique ID of the SingleInstance instance.
        /// </summary>
        public string InstanceId { get; }

        /// <summary>
        /// Gets a <see cref="WaitHandle"/> of the inner <see cref="Mutex"/> object.
        /// </summary>
        public WaitHandle WaitHandle {
            get {
                EnsureNotDisposed();
                // The name gets the Global\ prefix so that every session on the machine shares one
                // mutex, and the access rule lets processes under any account open it.
                return _singleMutex ?? (_singleMutex = SynchronizationHelper.CreateAllowEveryoneMutex(
                           $@"Global\{InstanceId}"));
            }
        }

        /// <summary>
        /// Tries to make the execution of a section of code a single one.
        /// </summary>
        /// <param name="millisecondsTimeout">The wait timeout in milliseconds; -1 means infinite value.</param>
        /// <returns><see langword="true"/> if the single execution is successfully granted.</returns>
        public bool TryMakeSingleInstance(int millisecondsTimeout) {
            return TryMakeSingleInstance(TimeSpan.FromMilliseconds(millisecondsTimeout));
        }

        /// <summary>
        /// Tries to make the execution of a section of code a single one.
        /// </summary>
        /// <param name="timeout">The wait timeout; <see cref="TimeSpan.InfiniteTimeSpan"/> means infinite value.</param>
        /// <returns><see langword="true"/> if the single execution is successfully granted.</returns>
        public bool TryMakeSingleInstance(TimeSpan timeout) {
            EnsureNotDisposed();
            // An abandoned mutex counts as acquired, so a previous owner that died does not block
            // this one forever.
            _madeSingle = SynchronizationHelper.WaitOneAbandonSafe(WaitHandle, timeout);
            return (bool)_madeSingle;
        }

        /// <summary>
        /// Makes the execution of a section of code a single one.
        /// </summary>
        /// <param name="millisecondsTimeout">The wait timeout in milliseconds; -1 means infinite value.</param>
        /// <exception cref="OperationAlreadyExecutingException">The execution cannot be exclusively granted.</exception>
        public void MakeSingleInstance(int millisecondsTimeout) {
            MakeSingleInstance(TimeSpan.FromMilliseconds(millisecondsTimeout));
        }

        /// <summary>
        /// Makes the execution of a section of code a single one.
        /// </summary>
        /// <param name="timeout">The wait timeout; <see cref="TimeSpan.InfiniteTimeSpan"/> means infinite value.</param>
        /// <exception cref="OperationAlreadyExecutingException">The execution cannot be exclusively granted.</exception>
        public void MakeSingleInstance(TimeSpan timeout) {
            if (!TryMakeSingleInstance(timeout)) {
                throw new OperationAlreadyExecutingException("The operation is currently being executed.");
            }
        }

        /// <summary>
        /// Releases owned resources.
        /// </summary>
        public void Dispose() {
            // Dispose can be called more than once; a later call only sets the flag again, and a
            // disposed instance throws from WaitHandle and TryMakeSingleInstance.
            if (_singleMutex != null && !_disposed) {
                if (_madeSingle == true) {
                    // ReleaseMutex must run on the thread that acquired the mutex, otherwise the
                    // release throws.
                    _singleMutex.ReleaseMutex();
                    _madeSingle = null;
                }

                _singleMutex.Close();
                _singleMutex = null;
            }

            _disposed = true;
        }

        private void EnsureNotDisposed() {
            ThrowHelper.ThrowIfDisposed(_disposed, GetType());
        }
    }
}
