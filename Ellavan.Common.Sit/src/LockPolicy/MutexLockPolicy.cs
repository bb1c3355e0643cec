/*
 * Locks through a named operating-system mutex, so every MutexLockPolicy built with the same name
 * shares one lock, even across processes. Lock waits up to the timeout, five minutes by default,
 * and then throws TimeoutException.
 */
using System;
using System.Threading;

namespace Ellavan.Common.Sit.LockPolicy
{
    public class MutexLockPolicy : ILockPolicy, IDisposable
    {
        static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(5);
        readonly Mutex _mutex;
        readonly TimeSpan _timeout;

        public MutexLockPolicy(string mutexName, TimeSpan timeout)
        {
            _mutex = new Mutex(false, mutexName);
            _timeout = timeout;
        }

        public MutexLockPolicy(string mutexName) : this(mutexName, DefaultTimeout)
        {
        }

        public void Lock()
        {
            if (!_mutex.WaitOne(_timeout))
            {
                throw new TimeoutException("Timed out waiting for the mutex lock.");
            }
        }

        public void Unlock()
        {
            // ReleaseMutex must be called on the thread that acquired the mutex.
            _mutex.ReleaseMutex();
        }

        public void Dispose()
        {
            _mutex.Close();
            _mutex.Dispose();
        }
    }
}
