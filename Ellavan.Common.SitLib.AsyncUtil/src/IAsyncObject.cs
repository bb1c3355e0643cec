/*
 * Contract for an asynchronous source that yields one T per Begin/End pair.
 */
using System;

namespace Ellavan.Common.SitLib.AsyncUtil
{
	public interface IAsyncObject<T>
	{
		IAsyncResult Begin(
			AsyncCallback callback,
			object state);

		T End(IAsyncResult iar);

		void Abort(IAsyncResult iar);

		bool MoreDataAvailable {get;}

	}
}
