using System;
using System.Threading;

namespace Ellavan.Common.SitLib.AsyncUtil
{
	/// <summary>
	/// Exception occured during async operation
	/// </summary>
	public class AsyncResultException: Exception
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AsyncResultException(Exception innerException): base(UnwrapAsyncException(innerException)?.Message, UnwrapAsyncException(innerException))
		{
		}

		/// <summary>
		/// Unwrap AsyncResultEception onion
		/// </summary>
		public static Exception UnwrapAsyncException(Exception ex)
		{
			// Strips nested AsyncResultException layers; a null input gives null.
			var r = ex;
			while (r is AsyncResultException)
				r = r.InnerException;
			return r;
		}
	}

	/// <summary>
	/// All IAsyncResult implementation in this library has exceptions caught and retrown after IAsyncResult.EndXXX method is executed. This is done to allow consumer to process exceptions in his own way.
	/// </summary>
	public abstract class AsyncObjectBase<T>
	{
		/// <summary>
		/// Read async result
		/// </summary>
		/// <param name="iar"></param>
		/// <exception cref="AsyncResultException">User method exception exception</exception>
		protected virtual T End<K>(IAsyncResult iar) where K: AsyncResultBase<T>
		{
			return AsyncResultBase<T>.End<K>(iar);
		}

		/// <summary>
		/// Abort async operation
		/// </summary>
		protected virtual void Abort<K>(IAsyncResult iar) where K: AsyncResultBase<T>
		{
			AsyncResultBase.Abort<K>(iar);
		}
	}

	/// <summary>
	/// Async primitive for async "Wait", "BeginWait", "EndWait" operations
	/// </summary>
	public class AsyncWait: AsyncObjectBase<bool>
	{
		/// <summary>
		/// IAsyncResult wait implementation
		/// </summary>
		protected class AsyncResult: AsyncResultBase<bool>
		{
			private ManualResetEvent aborted;
			private TimeSpan ts;
			private RegisteredWaitHandle rwh = null;

			/// <summary>
			/// Base constructor
			/// </summary>
			public AsyncResult(TimeSpan ts, AsyncCallback callback, object state): base(callback, state)
			{
				this.ts = ts;
				aborted = new ManualResetEvent(false);
				Result = false;
				// Fires once, on timeout or when the event is set; Result is false on timeout and
				// true when Abort completed the wait early.
				rwh = ThreadPool.RegisterWaitForSingleObject(aborted, (state_, timedOut) => base.OnComplete(false), null, ts, true);
			}

			/// <summary>
			/// Complete wait
			/// </summary>
			public override void Abort()
			{
				// Result is set before the event so the completion callback sees true.
				Result = true;
				aborted.Set();
			}

			/// <summary>
			/// IAsyncResult implementation
			/// </summary>
			public override void Close()
			{
				// Passing the event to Unregister makes it signalled once the callback has
				// finished, before it is closed.
				rwh.Unregister(aborted);
				aborted.Close();
				base.Close();
			}

		}

		/// <summary>
		/// Wait timespan
		/// </summary>
		protected TimeSpan ts;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="ts">Wait timespan</param>
		public AsyncWait(TimeSpan ts)
		{
			this.ts = ts;
		}

		/// <summary>
		/// Begin waitng for "ts" timespan
		/// </summary>   
		public virtual IAsyncResult BeginWait(AsyncCallback cb, object state)
		{
			return new AsyncResult(ts, cb, state);
		}

		/// <summary>
		/// Read async wait
		/// </summary>
		public virtual bool EndWait(IAsyncResult iar)
		{
			return End<AsyncResult>(iar);
		}

		/// <summary>
		/// Complete wait
		/// </summary>
		public virtual void Abort(IAsyncResult iar)
		{
			Abort<AsyncResult>(iar);
		}

	}

}
