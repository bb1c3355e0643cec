// Written from its callers (EventOmitList, CollectorStateStorage); the original helper was lost.
namespace Ellavan.SQLA.Common.Helpers
{
    using System;
    using System.Threading;

    /// <summary>
    /// Runs code while holding a named mutex, so processes that share a file take turns.
    /// </summary>
    public static class SyncHelper
    {
        public static T ExecuteWithMutex<T>(Func<T> func, string mutexName)
        {
            using (var mutex = new Mutex(false, mutexName))
            {
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // The previous owner died while holding it; the mutex is ours now.
                }

                try
                {
                    return func();
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        public static void ExecuteWithMutex(Action action, string mutexName)
        {
            ExecuteWithMutex<object>(() =>
            {
                action();
                return null;
            }, mutexName);
        }
    }
}
