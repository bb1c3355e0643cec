/*
 * Runs one action at a time on an injected thread pool and lets the caller block until it
 * finishes, rethrowing on the caller's thread any exception the action threw. Start claims a
 * started flag under a lock, clears the stored exception, wraps the action in a WorkItem that
 * records failures, and queues InvokeLoop. Wait blocks on the item's handle, clears the flag and
 * rethrows. A second Start made before a Wait that sees completion throws.
 */
using System;
namespace Ellavan.Common.Services.Threading
{

    internal class AsyncTaskRunner
    {
        private readonly object _threadOpFlagLocker = new object();
        private IThreadPool _corePool;

        /// <summary>
        /// Written by the pool thread and read by Wait after the handle is signaled.
        /// </summary>
        private Exception _invocationException;
        private volatile bool _isStarted;
        private WorkItem _workItem;

        public AsyncTaskRunner(IThreadPool threadPool)
        {
            _corePool = threadPool;
        }

        public void Start(Action action)
        {
            StartOrThrow();
            ResetException();
            _workItem = new WorkItem(state => { try { action(); } catch (Exception e) { _invocationException = e; } },null);
            _corePool.QueueUserWorkItem(InvokeLoop);
        }

        public void Start<T>(Action<T> action, T item)
        {
            StartOrThrow();
            ResetException();
            _workItem = new WorkItem(state => { try { action(item); } catch (Exception e) { _invocationException = e; } },item);
            _corePool.QueueUserWorkItem(InvokeLoop);
        }

        public void Wait()
        {
            if (!IsStarted())
                return;
            _workItem.WaitHandle.WaitOne();
            
            // Copied before the flag is cleared, so a Start from another thread, which resets the
            // field, cannot erase the exception this Wait must rethrow.
            var backUpException = _invocationException;
            SetStarted(false);
            SwallowOrThrow(backUpException);
        }

        public void Wait(int msTimeout)
        {
            if (!IsStarted())
                return;
            // If the timeout elapses, the flag stays set and nothing is thrown, so Start keeps
            // failing until a later Wait sees completion.
            if (_workItem.WaitHandle.WaitOne(msTimeout))
            {
                var backUpException = _invocationException;
                SetStarted(false);
                SwallowOrThrow(backUpException);
            }

        }

        private void ResetException()
        {
            _invocationException = null;
        }

        private bool IsStarted()
        {
            lock (_threadOpFlagLocker)
            {
                return _isStarted;
            }
        }

        private void SetStarted(bool value)
        {
            lock (_threadOpFlagLocker)
            {
                _isStarted = value;
            }
        }

        private void SwallowOrThrow(Exception exception)
        {
            if(exception!=null)
                throw exception;
        }

        private void StartOrThrow()
        {
            lock (_threadOpFlagLocker)
            {
                if (_isStarted)
                    throw new Exception("Cannot start new operation while operations in progress");
                _isStarted = true;
            }
        }

        private void InvokeLoop()
        {
            Exception tempException = default;
            try
            {
                _workItem.Invoke();
            }
            catch (Exception e)
            {
                tempException = e;
            }
            finally
            {
                if (tempException != null)
                    _invocationException = tempException;
            }
            

        }
    }
}
