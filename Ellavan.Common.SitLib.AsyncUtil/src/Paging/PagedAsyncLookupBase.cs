/*
 * Keeps paged searches alive between calls by mapping a random Guid mark to each search
 * implementation. A request with no mark creates a new search through lookup and registers it. A
 * request carrying the serialized mark of an earlier page finds that same search and continues it.
 * BeginSearch starts the implementation's asynchronous search, and EndSearch finishes it and
 * passes the mark bytes along. The entry is dropped once the search reports Completed, fails or is
 * aborted.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.AsyncUtil.Paging
{
	public abstract class PagedAsyncLookupBase<TRequest,TResult>
	{
		protected LookupBase<TRequest,TResult> lookup;

		protected abstract int GetPageSize(TRequest tr);
		protected abstract byte[] GetContinuationMark(TRequest t);

		public virtual IAsyncResult BeginSearch(
			TRequest searchRequest, 
			AsyncCallback callback, 
			object asyncState)
		{
			// The lookup right after registration can still fail if another thread removed the
			// entry in between, which leads to the InvalidOperationException.
			ContinuationMarkImpl contMark = FindOrCreateSearchImpl(searchRequest);
			ISearchImpl<TRequest,TResult> si;
			if(!list.TryGetValue(contMark, out si))
			{
				throw new InvalidOperationException();
			}

			return new AsyncResult(si, contMark, callback, asyncState);
		}

		public virtual TResult EndSearch(IAsyncResult asyncResult)
		{
			if(asyncResult == null) 
			{
				throw new ArgumentNullException("asyncResult");
			}
			AsyncResult ar = asyncResult as AsyncResult;
			if(ar == null) 
			{
				throw new ArgumentOutOfRangeException("asyncResult", asyncResult.GetType(), null);
			}

			ar.Wait(); 
			ar.Close();

			ISearchImpl<TRequest,TResult> si;
			if(!list.TryGetValue(ar.ContinuationMark, out si))
			{
				throw new InvalidOperationException();
			}

			TResult ret = default(TResult);
			try
			{
				// The implementation gets the 16 mark bytes along with the inner result; a later
				// request carrying those same bytes resolves to this implementation in
				// FindOrCreateSearchImpl.
				ret = si.EndSearch(ar.Result, ar.ContinuationMark.Serialize());

				if(si.Completed)
				{
					list.Remove(ar.ContinuationMark);
				}
			}
			catch(Exception)
			{
				// Removing on failure makes the mark unusable, so a retry with it gets
				// ArgumentOutOfRangeException from FindOrCreateSearchImpl.
				list.Remove(ar.ContinuationMark);
				throw;
			}

			return ret;
			
		}

		public virtual void Abort(IAsyncResult asyncResult)
		{
			if(asyncResult == null) 
			{
				throw new ArgumentNullException("asyncResult");
			}
			AsyncResult ar = asyncResult as AsyncResult;
			if(ar == null) 
			{
				throw new ArgumentOutOfRangeException("asyncResult", asyncResult.GetType(), null);
			}

			ISearchImpl<TRequest,TResult> si;
			if(!list.TryGetValue(ar.ContinuationMark, out si))
			{
				throw new InvalidOperationException();
			}

			// Removed before aborting, so the mark stops resolving even if the inner Abort throws.
			list.Remove(ar.ContinuationMark);
			si.Abort(ar.Result);
		}

		#region async implementation
		class AsyncResult : AsyncResultBase<IAsyncResult>
		{
			ContinuationMarkImpl mark;
			public AsyncResult(
				ISearchImpl<TRequest,TResult> tsi,
				ContinuationMarkImpl mark,
				AsyncCallback callback, 
				object state) : base(callback, state)
			{
				this.mark = mark;

				// Result first holds the inner handle returned here, so Abort can use it while the
				// search is still pending; Callback later overwrites it with the handle given at
				// completion.
				Result = tsi.BeginSearch(Callback, null);
			}

			void Callback(IAsyncResult iar)
			{
				Result = iar;
				OnComplete(iar.CompletedSynchronously);
			}

			public ContinuationMarkImpl ContinuationMark
			{
				get {return mark;}
			}


			public override void Abort()
			{
				throw new NotSupportedException();
			}
		}
		#endregion

		#region active search list

		/// <summary>
		/// Every access locks the dictionary because the begin, end and abort calls for one search
		/// may arrive on different threads.
		/// </summary>
		protected class ActiveSearchList<TSearchImpl>
		{
			Dictionary<ContinuationMarkImpl, TSearchImpl> activeSearchRequests = 
				new Dictionary<ContinuationMarkImpl,TSearchImpl>();
			
			public bool TryGetValue(ContinuationMarkImpl mark, out TSearchImpl tsi)
			{
				lock(activeSearchRequests)
				{
					return activeSearchRequests.TryGetValue(mark, out tsi);
				}
			}

			public void Add(ContinuationMarkImpl mark, TSearchImpl tsi)
			{
				lock(activeSearchRequests)
				{
					activeSearchRequests.Add(mark, tsi);
				}
			}

			public void Remove(ContinuationMarkImpl mark)
			{
				lock(activeSearchRequests)
				{
					activeSearchRequests.Remove(mark);
				}
			}
		}

		#endregion

		protected ActiveSearchList<ISearchImpl<TRequest,TResult>> 
			list = new ActiveSearchList<ISearchImpl<TRequest,TResult>>();

		#region serialized mark realization

		/// <summary>
		/// Equality and hashing go by the Guid value, so a mark rebuilt from bytes matches the
		/// instance stored when the search was registered.
		/// </summary>
		protected class ContinuationMarkImpl
		{
			Guid markData;

			public ContinuationMarkImpl()
			{
				this.markData = Guid.NewGuid();
			}

			public ContinuationMarkImpl(byte[] serializedMark)
			{
				// Guid's byte-array constructor needs exactly 16 bytes; other lengths throw, and
				// FindOrCreateSearchImpl turns that into an ArgumentException.
				this.markData = new Guid(serializedMark);
			}

			public override bool Equals(object obj)
			{
				ContinuationMarkImpl cm = obj as ContinuationMarkImpl;
				if(cm == null) 
				{
					return false;
				}
				return cm.markData == this.markData;
			}

			public override int GetHashCode()
			{
				return markData.GetHashCode();
			}

			public byte[] Serialize()
			{
				return markData.ToByteArray();
			}
		}

		protected virtual ContinuationMarkImpl FindOrCreateSearchImpl(TRequest searchRequest)
		{
			int pageSize = GetPageSize(searchRequest);
			// Zero or negative page sizes are rejected before any search is created or looked up.
			if(pageSize < 1) 
			{
				throw new ArgumentOutOfRangeException("pageSize", pageSize, null);
			}
			ISearchImpl<TRequest,TResult> si = null;
			ContinuationMarkImpl cm = null;
			byte[] serMark = GetContinuationMark(searchRequest);
			if(serMark == null)
			{
				si = lookup.CreateSearchImpl(searchRequest);
				cm = new ContinuationMarkImpl();

				list.Add(cm, si);
			}
			else
			{
				try
				{
					cm = new ContinuationMarkImpl(serMark);
				}
				catch(Exception e)
				{
					throw new ArgumentException(BitConverter.ToString(serMark), "serializedMark", e);
				}

				if(!list.TryGetValue(cm, out si))
				{
					throw new ArgumentOutOfRangeException("serializedMark", null, null);
				}
			}

			// Applied on every request, so successive pages of one search can use different sizes.
			si.SetPageSize(pageSize);

			return cm;
		}
		#endregion
	}
}
