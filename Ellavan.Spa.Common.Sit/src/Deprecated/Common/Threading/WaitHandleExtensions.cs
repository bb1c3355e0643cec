using System;
using System.Threading;

namespace Ellavan.Spa.Common.Sit.Deprecated.Common.Threading
{
    /// <summary>
    /// Lost extension (SingleInstance calls WaitOneAbandonSafe on its mutex): 054's
    /// SynchronizationHelper.WaitOneAbandonSafe, reached as an extension of the handle.
    /// </summary>
    internal static class WaitHandleExtensions
    {
        public static bool WaitOneAbandonSafe(this WaitHandle waitHandle, TimeSpan timeout)
        {
            return SynchronizationHelper.WaitOneAbandonSafe(waitHandle, timeout);
        }
    }
}
