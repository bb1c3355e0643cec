using System;
using System.Threading;

namespace Ellavan.Common.SitLib.AsyncUtil
{
	/// <summary>
	/// Base class for IAsyncResult
	/// </summary>
	public abstract class AsyncResultBase : IAsyncResult
	{
		/// <summary>
		/// The event is created lazily; eventSet records completion that happens before any caller
		/// asks for the handle.
		/// </summary>
		private ManualResetEvent wh = null;
		private bool eventSet = false;
		private object lazyEvent = new object();

		/// <summary>
		/// Callback for async complete
		/// </summary>
		protected AsyncCallback callback;

		private object state;

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		public AsyncResultBase(AsyncCallback callback, object state)
		{
			this.callback = callback;
			this.state = state;
		}

		/// <summary>
		/// Capture IAsyncResult completion
		/// </summary>
		protected virtual void OnComplete(bool synchronous)
		{
			CompletedSynchronously = synchronous;
			IsCompleted = true;
			// The event is set before the callback runs, so a callback that waits on the handle
			// does not block.
			SetEvent();

			if (callback != null)
				InvokeCallback();
		}

		/// <summary>
		/// Invoke IAsyncResult callback
		/// </summary>
		protected virtual void InvokeCallback()
		{
			callback(this);
		}

		/// <summary>
		/// Set completion event
		/// </summary>
		private void SetEvent()
		{
			// Sharing this lock with the AsyncWaitHandle getter keeps a handle created during
			// completion from missing the Set.
			lock (lazyEvent)
			{
				if (wh != null)
					wh.Set();
				eventSet = true;
			}
		}

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		public object AsyncState => state;

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		public WaitHandle AsyncWaitHandle
		{
			get
			{
				lock (lazyEvent)
				{
					if (wh == null)
						wh = new ManualResetEvent(eventSet);
					return wh;
				}
			}
		}

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		public bool CompletedSynchronously { get; protected set; }

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		public bool IsCompleted { get; protected set; }

		/// <summary>
		/// Exception occured during async operation
		/// </summary>
		public Exception AsyncException { get; protected set; }

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		public virtual void Close()
		{
			if (wh != null)
				wh.Close();
		}

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		public void Wait()
		{
			// Skips creating a handle when completion has already been recorded.
			if (!eventSet)
				AsyncWaitHandle.WaitOne();
		}

		/// <summary>
		/// Safely cast IAsyncResult implementation
		/// </summary>
		/// <typeparam name="TResult"></typeparam>
		public static TResult CastAsyncResult<TResult>(IAsyncResult iar) where TResult: class
		{
			if (iar == null)
				throw new ArgumentNullException(nameof(iar));
			TResult ar = iar as TResult;
			if (ar == null)
				throw new ArgumentOutOfRangeException(nameof(iar), iar.GetType(), typeof(TResult).ToString());
			return ar;
		}

		/// <summary>
		/// Call Abort on IAsyncResult implementation
		/// </summary>
		public static void Abort<K>(IAsyncResult iar) where K: AsyncResultBase
		{
			CastAsyncResult<K>(iar).Abort();
		}

		/// <summary>
		/// Abort async operation
		/// </summary>
		public abstract void Abort();

	}

	/// <summary>
	/// Base class for typed IAsyncResult
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public abstract class AsyncResultBase<T>: AsyncResultBase
	{
		/// <summary>
		/// The result of async operation
		/// </summary>
		public T Result { get; protected set; }

		/// <summary>
		/// Base constructor
		/// </summary>
		public AsyncResultBase(AsyncCallback callback, object state) : base(callback, state) { }

		/// <summary>
		/// Convert IAsyncResult implementation to typed instance
		/// </summary>
		/// <typeparam name="K"></typeparam>
		/// <exception cref="ArgumentException">Argument is not typed AsyncResultBase</exception>
		/// <exception cref="ArgumentNullException">Argument is null</exception>
		public static T End<K>(IAsyncResult iar) where K: AsyncResultBase<T>
		{
			K res = AsyncResultBase.CastAsyncResult<K>(iar);
			// Blocks until completion, then closes the handle, so End must be called only once per
			// result.
			res.Wait();
			res.Close();

			// Exceptions captured during the operation surface here, wrapped, rather than on the
			// thread that ran the operation.
			if (res.AsyncException != null)
				throw new AsyncResultException(res.AsyncException);

			return res.Result;
		}

	}
}
