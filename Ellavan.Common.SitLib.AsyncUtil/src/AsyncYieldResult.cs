using System;
using System.Collections.Generic;
using System.Threading;

namespace Ellavan.Common.SitLib.AsyncUtil
{
	/// <summary>
	/// Wrap arbitrary code with IAsyncResult implementation. "YieldReturn" and "Having IAsyncResult return values" features must be used within the code.
	/// </summary>
	public abstract class AsyncYieldResult<T>: AsyncResultBase<T>
	{
		/// <summary>
		/// Enumerator over wrapped code
		/// </summary>
		private IEnumerator<object> en;

		/// <summary>
		/// callLock serialises enumerator steps; abortLock serialises calls to the registered abort
		/// delegate.
		/// </summary>
		private object callLock = new object();
		private object abortLock = new object();
		private Action abort;

		/// <summary>
		/// Set on Abort call
		/// </summary>
		protected bool aborted = false;

		/// <summary>
		/// Total number ot enumerator iterations. Used to classify operation as synchronous / asynchronous
		/// </summary>
		protected int CallCount = 0;

		/// <summary>
		/// Base constructor
		/// </summary>
		public AsyncYieldResult(AsyncCallback callback, object state) : base(callback, state) { }

		/// <summary>
		/// Launch enumerator semantics
		/// </summary>
		protected void Init()
		{
			en = CreateEnum().GetEnumerator();
			// Runs the first step on the calling thread; everything up to the first yield runs
			// synchronously inside the constructor.
			OnEnd(null);
		}

		/// <summary>
		/// User provided enumerator over asynchronous code
		/// </summary>
		/// <returns></returns>
		protected abstract IEnumerable<object> CreateEnum();

		/// <summary>
		/// Conditional invokation of enumerator
		/// </summary>
		protected void OnAsyncEnd(IAsyncResult iar)
		{
			// Synchronous completions are skipped here because WaitRequired returned false and the
			// enumerator keeps running inline.
			if (iar.CompletedSynchronously)
				return;
			OnEnd(iar);
		}

		private void OnEnd(IAsyncResult iar)
		{
			// A synchronously completed result is resumed on the thread pool instead of deepening
			// the current stack.
			if (iar != null && iar.CompletedSynchronously)
				ThreadPool.QueueUserWorkItem(state => OnEnd_());
			else
				OnEnd_();
		}

		/// <summary>
		/// Call User provided OnComplete with cached value
		/// </summary>
		protected void OnComplete()
		{
			// Synchronous only if completion happens during the first step, before CallCount is
			// incremented.
			OnComplete(CallCount == 0);
		}

		/// <summary>
		/// Invoke enumerator and capture exceptions
		/// </summary>
		private void OnEnd_()
		{
			lock (callLock)
			{
				try
				{
					en.MoveNext();
				}
				catch (Exception ex)
				{
					AsyncException = ex;
					// An exception from a step completes the operation with AsyncException set, so
					// End rethrows it.
					OnComplete();
				}
				CallCount++;
			}
		}
		
		private void RegisterAbort(Action<IAsyncResult> aa, IAsyncResult iar)
		{
			abort = delegate {
				lock (abortLock)
					aa(iar);
			};
			
			// Covers an Abort that arrived before the inner operation was registered; the abort is
			// replayed on the thread pool.
			if (aborted)
				ThreadPool.QueueUserWorkItem(state => abort());
		}

		/// <summary>
		/// Conditional execution of aborted operation
		/// </summary>
		protected bool WaitRequired(Action<IAsyncResult> aa, IAsyncResult iar)
		{
			// False means the result is already available and the enumerator must not yield.
			if (iar.CompletedSynchronously)
				return false;
			RegisterAbort(aa, iar);
			return true;
		}

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		public override void Abort()
		{
			// Set before the delegate check, so a later RegisterAbort still sees the flag and
			// replays the abort.
			aborted = true;
			if (abort != null)
				abort();
		}

		/// <summary>
		/// IAsyncResult implementation
		/// </summary>
		public override void Close()
		{
			// Disposing the enumerator runs any pending finally blocks in CreateEnum.
			if (en != null)
				en.Dispose();
			base.Close();
		}
	}
}
