/*
 * Runs a page-producing search on a thread-pool thread and exposes it through the IAsyncObject
 * pattern, with each Begin call yielding one collection from the derived SearchSync. Begin queues
 * the work through the nested AsyncResult. End blocks until that work finishes and rethrows any
 * captured exception wrapped in AsyncResultException. Once moreDataAvailable is false, Begin
 * returns an EmptyAsyncResult and End returns an empty array instead of running another search.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.AsyncUtil.Paging
{
	public abstract class PageThreadPooledSearch<TResultInfo> : IAsyncObject<ICollection<TResultInfo>>
	{
		public int PageSize{get;set;}

		/// <summary>
		/// Runs on a pool thread and receives the AsyncResult, so it can read Aborted while
		/// working.
		/// </summary>
		protected abstract ICollection<TResultInfo> SearchSync(
			AsyncResult asr);
		
		/// <summary>
		/// Starts true so the first Begin queues a search; derived classes can clear it to stop
		/// further searches.
		/// </summary>
		protected bool moreDataAvailable = true;

		public PageThreadPooledSearch(
			int pageSize)
		{
			PageSize = pageSize;
		}

		public IAsyncResult Begin(AsyncCallback callback, object state)
		{
			if(!moreDataAvailable)
			{
				return new EmptyAsyncResult(callback, state);
			}

			return new AsyncResult(this, callback, state);
		}

		public ICollection<TResultInfo> End(IAsyncResult asyncResult)
		{
			if(asyncResult == null) 
			{
				throw new ArgumentNullException("asyncResult");
			} 

			EmptyAsyncResult asn = asyncResult as EmptyAsyncResult;
			if(asn != null) 
			{
				asn.Close();
				return new TResultInfo[0];
			}

			AsyncResult asr = asyncResult as AsyncResult;
			if(asr == null) 
			{
				throw new ArgumentOutOfRangeException("asyncResult", asyncResult.GetType(), null);
			}

			// Waiting before Close makes sure the pool thread has set Result or AsyncException
			// before they are read.
			asr.Wait();
			asr.Close();

			if(asr.AsyncException != null) 
			{
				throw new AsyncResultException(asr.AsyncException);
			}

			return asr.Result;
		}

		public void Abort(IAsyncResult asyncResult)
		{
			if(asyncResult == null) 
			{
				throw new ArgumentNullException("asyncResult");
			} 

			EmptyAsyncResult asn = asyncResult as EmptyAsyncResult;
			if(asn != null) 
			{
				asn.Close();
				return;
			}

			AsyncResult asr = asyncResult as AsyncResult;
			if(!(asyncResult is AsyncResult)) 
			{
				throw new ArgumentOutOfRangeException("asyncResult", asyncResult.GetType(), null);
			}

			asr.Abort();
		}

		public bool MoreDataAvailable
		{
			get
			{
				return moreDataAvailable;
			}
		}

		protected class AsyncResult : AsyncResultBase<ICollection<TResultInfo>>
		{
			public bool Aborted {get; protected set;}

			PageThreadPooledSearch<TResultInfo> pas3;

			public AsyncResult(
				PageThreadPooledSearch<TResultInfo> pas3,
				AsyncCallback callback, 
				object state) : base(callback, state)
			{
				this.pas3 = pas3;
				// Queueing in the constructor starts the search as soon as Begin returns, before
				// any End call.
				ThreadPool.QueueUserWorkItem(Queue);
			}

			void Queue(object state_)
			{
				try
				{
					Result = this.pas3.SearchSync(this);
				}
				catch(Exception e)
				{
					AsyncException = e;
				}
				OnComplete(false);
			}

			public override void Abort()
			{
				// Only sets a flag: the running SearchSync is not interrupted, and End still waits
				// for it to finish.
				Aborted = true;
			}
		}
	}
}
