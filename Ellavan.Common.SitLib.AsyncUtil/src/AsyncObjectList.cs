/*
 * Reads several async sources one after another as a single source; Begin moves to the next source
 * when the current one has no more data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.SitLib.AsyncUtil
{
	/// <summary>
	/// IAsyncObject list with sequential execution, stops on *first* call to "End" which returns non-null
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class AsyncObjectList<T>: IAsyncObject<T> where T: class
	{
		private IList<IAsyncObject<T>> list;

		public AsyncObjectList(ICollection<IAsyncObject<T>> list)
		{
			if (list.Count == 0)
				throw new ArgumentOutOfRangeException(nameof(list), list.Count, null);

			this.list = new List<IAsyncObject<T>>(list);
			MoreDataAvailable = true;
		}

		private int offset = 0;

		public IAsyncResult Begin(AsyncCallback callback, object state)
		{
			// Moves at most one source per call; once the last source is exhausted, it still
			// begins on that source and clears MoreDataAvailable.
			if (!list[offset].MoreDataAvailable)
			{
				if (offset < list.Count - 1)
					offset++;
				else
					MoreDataAvailable = false;
			}
			return list[offset].Begin(callback, state);
		}

		public T End(IAsyncResult iar)
		{
			// Goes to the source the latest Begin chose, so End must be called before the next
			// Begin.
			return list[offset].End(iar);
		}

		public void Abort(IAsyncResult iar)
		{
			list[offset].Abort(iar);
		}

		public bool MoreDataAvailable { get; private set; }

	}
}
