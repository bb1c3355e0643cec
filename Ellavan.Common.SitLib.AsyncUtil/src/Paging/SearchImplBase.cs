/*
 * Builds one page of results at a time from an item source that is set up once per search. The
 * nested AsyncResult runs an iterator. On the first page it calls BeginInit and EndInit to obtain
 * prom; on every page it then pulls items from prom one Begin/End pair at a time until PageSize
 * items are collected or prom has no more data. EndSearch returns the page and sets Completed when
 * prom is missing or exhausted. Progress, completion, aborts and errors are logged under
 * InstanceId.
 */
using System;
using Ellavan.Common.SitLib.Utils;
using System.Collections.Generic;
using System.Collections;

namespace Ellavan.Common.SitLib.AsyncUtil.Paging 
{
	public abstract class SearchImplBase<TResultInfo>
	{
		public int PageSize{get;set;}

		protected Ellavan.Common.SitLib.Utils.ILog logger;

		protected IAsyncObject<TResultInfo> prom;
		protected string targetName;

		/// <summary>
		/// Set after the first successful init, so later pages reuse the same prom instead of
		/// initializing again.
		/// </summary>
		protected bool isInit = false;

		#region sync members implenatbion
		protected abstract IAsyncResult BeginInit(AsyncCallback callback, object state);

		protected abstract IAsyncObject<TResultInfo> EndInit(IAsyncResult iar);

		protected abstract void AbortInit(IAsyncResult iar);

		protected abstract void OnResult(TResultInfo ti);
		#endregion

		public SearchImplBase(
			int pageSize)
		{
			PageSize = pageSize;
		}

		#region AS members implementation

		public IAsyncResult BeginSearch(
			AsyncCallback callback, 
			object state)
		{
			return new AsyncResult(this, callback, state);
		}

		public ICollection<TResultInfo> EndSearch(IAsyncResult asyncResult)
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

			if(ar.AsyncException != null) 
			{
				throw new AsyncResultException(ar.AsyncException);
			}

			// For example, PageSize 10 over 25 items gives pages of 10, 10 and 5; only after the
			// third page is MoreDataAvailable false and Completed true.
			Completed = prom == null || !prom.MoreDataAvailable;

			return ar.Result;
		}

		public bool Completed {get;private set;}

		public void Abort(IAsyncResult iar)
		{
			AsyncResult ar = iar as AsyncResult;
			if(!(iar is AsyncResult)) 
			{
				throw new ArgumentOutOfRangeException("iar", iar.GetType(), null);
			}

			ar.Abort();
		}

		public virtual object InstanceId
		{
			get
			{
				// The hash code in hex, for example 42 becomes "2A", used to tell operations apart
				// in log lines.
				return this.GetHashCode().ToString("X");
			}
		}

		internal class AsyncResult : AsyncYieldResult<ICollection<TResultInfo>>
		{
			SearchImplBase<TResultInfo> si;
			Ellavan.Common.SitLib.Utils.ILog logger;

			public AsyncResult(
				SearchImplBase<TResultInfo> si,
				AsyncCallback callback, 
				object state) : base(callback, state)
			{
				// A fresh list on each call, so every page starts empty before its count is
				// compared to PageSize.
				Result = new List<TResultInfo>();
				this.si = si;
				logger = si.logger;
				Init();
			}

			protected override IEnumerable<object> CreateEnum()
			{
				using(IEnumerator<object> steps = CreateEnum_().GetEnumerator())
				{
					for(;;)
					{
						// Only MoveNext is guarded, so an exception from any step is logged before
						// being rethrown; the yield stays outside because C# forbids yield return
						// inside a try block that has a catch.
						try
						{
							if(!steps.MoveNext())
							{
								break;
							}
						}
						catch(Exception e)
						{
							logger.Error(
								string.Format("Asynchronous operation ({0}) was completed with error: {1}", 
								si.InstanceId, e));
							throw;
						}
						yield return steps.Current;
					}
				}
			}

			IEnumerable<object> CreateEnum_()
			{
				if(!si.isInit)
				{
					logger.Info(string.Format("Asynchronous operation ({0}) starting", si.InstanceId));
					IAsyncResult iar = si.BeginInit(OnAsyncEnd, null);
					// If the init call has not finished, the iterator yields and resumes later;
					// AbortInitLog goes along with the pending call and, when invoked, aborts it
					// and logs a warning.
					if(WaitRequired(AbortInitLog, iar))
					{
						yield return null;
					}
					si.prom = si.EndInit(iar);
					si.isInit = true;
				}

				for(;;)
				{
					if(Result.Count >= si.PageSize || si.prom == null || !si.prom.MoreDataAvailable)
					{

						logger.Info(
							string.Format("Asynchronous operation ({0}) was completed (result count {1})", 
							si.InstanceId, Result.Count));
						break;
					}
					IAsyncResult iar = si.prom.Begin(OnAsyncEnd, null);
					if(WaitRequired(AbortLog, iar))
					{
						yield return null;
					}
					
					TResultInfo info = si.prom.End(iar);
					if(info == null) 
					{
						// Null items are skipped and do not count toward PageSize.
						continue;//pseudo results
					}

					si.OnResult(info);

					Result.Add(info);
				}

				// The iterator completes the page itself after the loop, and the final yield ends
				// that step.
				OnComplete();
				yield return null;
			}

			void AbortInitLog(IAsyncResult iar)
			{
				si.AbortInit(iar);

				logger.Warn(
					string.Format("Asynchronous operation init ({0}) was aborted", si.InstanceId));
			}

			void AbortLog(IAsyncResult iar)
			{
				si.prom.Abort(iar);

				logger.Warn(
					string.Format("Asynchronous operation ({0}) was aborted", si.InstanceId));
			}
		}
		#endregion
	}
}
