using System;
using System.Collections.Generic;
using System.Threading;

namespace Ellavan.Common.SitLib.AsyncUtil
{
	/// <summary>
	/// Counting Semaphore
	/// </summary>
	public class AsyncSemaphore: AsyncObjectBase<AsyncSemaphore.Lock>
	{
		/// <summary>
		/// Maximum number of simultaneous locks
		/// </summary>
		public int MaxCount { get; private set; }

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		private class AsyncResult: AsyncResultBase<Lock>
		{
			private AsyncSemaphore sm;

			/// <summary>
			/// Constructor
			/// </summary>
			public AsyncResult(AsyncSemaphore sm, Lock l, AsyncCallback cb, object state): base(cb, state)
			{
				this.sm = sm;
				Result = l;
			}

			/// <summary>
			/// Call OnComplete in synchronous / asynchronous manner
			/// </summary>
			/// <param name="synchronous"></param>
			public void Complete(bool synchronous)
			{
				OnComplete(synchronous);
			}

			/// <summary>
			/// Abort waiting IAsyncObject instance
			/// </summary>
			public override void Abort()
			{
				lock (sm.lockObject)
				{
					// Only a queued request can be aborted; an already granted lock is left
					// untouched.
					if (sm.queuedLock.Remove(this))
					{
						AsyncException = new OperationCanceledException();
						// Completion is queued to the thread pool so the callback does not run
						// while lockObject is held.
						ThreadPool.QueueUserWorkItem(state => OnComplete(false));
						// Removing a waiter does not free a slot, so this re-check grants nothing
						// unless slots were already free.
						sm.Notify(false);
					}
				}
			}

		}

		private object lockObject = new object();
		private List<Lock> activeLock = new List<Lock>();
		private List<AsyncResult> queuedLock = new List<AsyncResult>();

		/// <summary>
		/// Constructor
		/// </summary>
		public AsyncSemaphore(int maxCount)
		{
			MaxCount = maxCount;
		}

		/// <summary>
		/// Begin async operation
		/// </summary>
		public IAsyncResult BeginWait(AsyncCallback cb, object state)
		{
			var l = new Lock();
			var iar = new AsyncResult(this, l, cb, state);
			lock (lockObject)
			{
				// A free slot is granted at once and completes synchronously, invoking the
				// callback while lockObject is held.
				if (activeLock.Count < MaxCount)
				{
					activeLock.Add(l);
					iar.Complete(true);
				}
				else
					queuedLock.Add(iar);
				return iar;
			}
		}

		/// <summary>
		/// Return Lock instance
		/// </summary>
		/// <exception cref="AsyncResultException">User code exception occured</exception>
		/// <exception cref="ArgumentOutOfRangeException">Exception is not typed</exception>
		public Lock End(IAsyncResult iar)
		{
			return End<AsyncResult>(iar);
		}

		/// <summary>
		/// Cancel the Lock instance
		/// </summary>
		public void Abort(IAsyncResult iar)
		{
			Abort<AsyncResult>(iar);
		}

		/// <summary>
		/// Free the lock and notify next waiting instance
		/// </summary>
		public void Release(Lock l)
		{
			lock (lockObject)
			{
				// Releasing a lock that is not active, including a second release, throws.
				if (!activeLock.Remove(l))
					throw new ArgumentOutOfRangeException();
				Notify(false);
			}
		}

		/// <summary>
		/// Notify next waiting instance of becoming active Lock instance
		/// </summary>
		private void Notify(bool synchronous)
		{
			lock (lockObject)
			{
				// Waiters are granted in FIFO order until the slots run out; callbacks run under
				// lockObject, so they must not block on another thread that needs this semaphore.
				while (queuedLock.Count > 0 && activeLock.Count < MaxCount)
				{
					activeLock.Add(queuedLock[0].Result);
					queuedLock[0].Complete(synchronous);
					queuedLock.RemoveAt(0);
				}
			}
		}

		/// <summary>
		/// Semaphore lock token
		/// </summary>
		public class Lock { }
	}

}
