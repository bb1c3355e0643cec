/*
 * Collects wait handles in a list and waits on them as a group. Every addition is counted, and on
 * each multiple of the configured count the list is scanned and handles that are already signaled
 * are dropped, so it does not grow without bound. Each wait method copies the list to an array and
 * passes it to the matching WaitHandle.WaitAny or WaitAll overload.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ellavan.Common.Services.Threading
{
    /// <summary>
    /// Container stores waiting objects and cleanup signaled ones
    /// </summary>
    /// <remarks>This class isn't thread safe.</remarks>
    public class WaitHandleContainer
    {
        public int Count => _handles.Count;

        /// <param name="additionsBeforeClearing">How many additions to preform before cleaning signaled wait handles</param>
        public WaitHandleContainer(int additionsBeforeClearing = 1000)
        {
            // Must be nonzero: AddHandle takes the running count modulo this value, and a zero
            // divisor throws DivideByZeroException.
            _additionsBeforeClearing = additionsBeforeClearing;
        }

        private readonly List<WaitHandle> _handles = new List<WaitHandle>();

        private int _invokeCount = 0;

        private readonly long _additionsBeforeClearing;

        public void AddHandle(WaitHandle handle)
        {
            _handles.Add(handle);
            _invokeCount++;
            // With the default 1000, pruning runs on the 1000th, 2000th and later additions,
            // counting every addition rather than the current list size.
            if (((_invokeCount % _additionsBeforeClearing) == 0))
            {
                RemoveSignalled();
            }
        }

        public int WaitAny()
        {
            // WaitHandle.WaitAny and WaitAll accept at most 64 handles, so a larger list makes
            // these calls throw.
            return WaitHandle.WaitAny(_handles.ToArray());
        }

        public bool WaitAll()
        {
            return WaitHandle.WaitAll(_handles.ToArray());
        }

        public int WaitAny(TimeSpan timeout)
        {
            return WaitHandle.WaitAny(_handles.ToArray(), timeout);
        }

        public bool WaitAll(TimeSpan timeout)
        {
            return WaitHandle.WaitAll(_handles.ToArray(), timeout);
        }

        public int WaitAny(int millisecondsTimeout)
        {
            return WaitHandle.WaitAny(_handles.ToArray(), millisecondsTimeout);
        }

        public bool WaitAll(int millisecondsTimeout)
        {
            return WaitHandle.WaitAll(_handles.ToArray(), millisecondsTimeout);
        }

        /// <summary>
        /// Rlease signaled wait handles
        /// </summary>
        public void RemoveSignalled()
        {
            // Walking from the end keeps RemoveAt from shifting entries that have not been checked
            // yet.
            for (int i = _handles.Count - 1; i >= 0; i--)
            {
                // Waits up to 1 ms per handle; on an auto-reset event a successful check also
                // consumes its signal.
                if (_handles[i].WaitOne(1))
                {
                    _handles.RemoveAt(i);
                }
            }
        }
    }
}
