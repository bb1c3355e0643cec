using System;
using System.Threading;

namespace Ellavan.Common.SitLib.AsyncUtil
{
	/// <summary>
	/// Trivial IAsyncResult
	/// </summary>
	public class EmptyAsyncResult : IAsyncResult
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public EmptyAsyncResult(AsyncCallback callback, object state)
		{
			// The handle is already signalled, since the result is complete from construction.
			AsyncWaitHandle = new ManualResetEvent(true);
			this.callback = callback;
			this.state = state;
			
			CompletedSynchronously = true;
			IsCompleted = true;

			// The callback runs inside the constructor, before the caller receives the object.
			if (callback != null)
				callback(this);
		}

		/// <summary>
		/// Completion callback
		/// </summary>
		protected AsyncCallback callback;

		/// <summary>
		/// User state
		/// </summary>
		protected object state;

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		public object AsyncState => state;

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		public WaitHandle AsyncWaitHandle { get; protected set; }

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		public bool CompletedSynchronously { get; protected set; }

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		public bool IsCompleted { get; protected set; }

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		public void Close()
		{
			if (AsyncWaitHandle != null)
				AsyncWaitHandle.Close();
		}

	}

}
