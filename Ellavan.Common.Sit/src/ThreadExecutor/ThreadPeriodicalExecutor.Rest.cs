using System;

namespace Ellavan.Common.Sit.ThreadExecutor
{
    // The rest of ThreadPeriodicalExecutor, lost from the decompiled tree; written from the
    // fields and helpers of the other half.
    public abstract partial class ThreadPeriodicalExecutor
    {
        /// <summary>
        /// Stops the thread if it runs, then closes the events; a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
                return;

            Stop();
            isDisposed = true;
            CloseResources();
        }
    }
}
