using System;

namespace Ellavan.Common.SitLib.AsyncUtil
{
	/// <summary>
	/// Wrap active IAsyncObject with semaphore in order to limit the amount of active requests at the same time. The instance is active from on the first call to Begin until the second call to End.
	/// </summary>
	public class LockedAsyncObject<T>: AsyncObjectBase<T>, IAsyncObject<T>
	{
		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		private class AsyncResult: AsyncYieldResult<T>
		{
			private LockedAsyncObject<T> lao;

			/// <summary>
			/// Constructor
			/// </summary>
			public AsyncResult(LockedAsyncObject<T> lao, AsyncCallback callback, object state) : base(callback, state)
			{
				this.lao = lao;
				Init();
			}

			/// <summary>
			/// IAsyncResult implementation
			/// </summary>
			protected override System.Collections.Generic.IEnumerable<object> CreateEnum()
			{
				// Acquisition blocks the stepping thread until a slot is free; it is not a yield.
				var l = lao.sm.End(lao.sm.BeginWait(null, null));
				try
				{
					var iar = lao.unlocked.Begin(OnAsyncEnd, null);
					if (WaitRequired(lao.unlocked.Abort, iar))
						yield return null;
					Result = lao.unlocked.End(iar);
				}
				finally
				{
					// The slot is released on success, on exception, and when an unfinished
					// enumerator is disposed by Close.
					lao.sm.Release(l);
				}

				// Runs after the release, so a waiting caller can take the slot before this
				// callback fires.
				base.OnComplete();

				yield break;
			}

		}

		/// <summary>
		/// Constructor
		/// </summary>
		public LockedAsyncObject(IAsyncObject<T> unlocked, AsyncSemaphore sm)
		{
			this.unlocked = unlocked;
			this.sm = sm;
		}

		private IAsyncObject<T> unlocked;
		private AsyncSemaphore sm;

		/// <summary>
		/// IAsyncObject implementation
		/// </summary>
		public bool MoreDataAvailable => unlocked.MoreDataAvailable;

		/// <summary>
		/// Begin asynchronous operation
		/// </summary>
		public IAsyncResult Begin(AsyncCallback callback, object state)
		{
			return new AsyncResult(this, callback, state);
		}

		/// <summary>
		/// Read async result. Must be called exactly *once* on IAsyncResult.
		/// </summary>
		/// <param name="iar"></param>
		/// <exception cref="AsyncResultException">User method exception occured</exception>
		public T End(IAsyncResult iar)
		{
			return End<AsyncResult>(iar);
		}

		/// <summary>
		/// Abort async operation
		/// </summary>
		public void Abort(IAsyncResult iar)
		{
			Abort<AsyncResult>(iar);
		}

	}

}
