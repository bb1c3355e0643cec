// Missing from the tree; written from their callers (011, 102 and 110 use SynchronizedObjectStorage<T>).
using System;
using System.Threading;

namespace Ellavan.Common.Services.IO
{
    /// <summary>Position of a stream after an item was written to it.</summary>
    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(long position)
        {
            Position = position;
        }

        public long Position { get; private set; }
    }

    /// <summary>
    /// An object storage whose reads and writes hold a named system mutex, so processes that share
    /// the lock name never read a file another one is writing.
    /// </summary>
    public class SynchronizedObjectStorage<T> : IObjectStorage<T>
    {
        private readonly IObjectStorage<T> _storage;
        private readonly Mutex _mutex;

        public SynchronizedObjectStorage(IObjectStorage<T> storage, string lockName)
        {
            _storage = storage;
            _mutex = new Mutex(false, lockName);
        }

        public T Read()
        {
            return Locked(() => _storage.Read());
        }

        public void Write(T item)
        {
            Locked(() => { _storage.Write(item); return true; });
        }

        public void Dispose()
        {
            _storage.Dispose();
            _mutex.Dispose();
        }

        private TResult Locked<TResult>(Func<TResult> action)
        {
            try
            {
                _mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // The previous holder died; the mutex is ours now.
            }
            try
            {
                return action();
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }
    }
}
