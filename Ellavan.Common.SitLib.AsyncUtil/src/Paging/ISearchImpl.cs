/*
 * Contract for a resumable search that is started, ended with its continuation mark, aborted, and
 * reports when it is done.
 */
using System;

namespace Ellavan.Common.SitLib.AsyncUtil.Paging
{
	public interface ISearchImpl<TRequest, TResult>
	{
		int GetPageSize(TRequest tr);
		void SetPageSize(int pageSize);

		IAsyncResult BeginSearch(AsyncCallback callback, object asyncState);
		TResult EndSearch(IAsyncResult iar, byte[] serializedMark);
		void Abort(IAsyncResult iar);

		bool Completed {get;}
	}
}
