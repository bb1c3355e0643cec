/*
 * Holds a callback with its argument and a manual-reset event that starts unsignaled, so waiters
 * on WaitHandle block until Invoke has run the callback.
 */
using System.Threading;

namespace Ellavan.Common.Services.Threading
{
    internal class WorkItem
    {
        private WaitCallback _workItem;
        private object _parameter;

        private readonly ManualResetEvent _manualResetEvent = new ManualResetEvent(false);
        internal WorkItem(WaitCallback wcb, object prm)
        {
            _workItem = wcb;
            _parameter = prm;
        }

        public void Invoke()
        {
            _manualResetEvent.Reset();
            try
            {
                _workItem(_parameter);
            }
            finally
            {
                // Set in finally so that waiters are released even when the callback throws.
                _manualResetEvent.Set();
            }
            
        }

        public WaitHandle WaitHandle => _manualResetEvent;
    }
}
