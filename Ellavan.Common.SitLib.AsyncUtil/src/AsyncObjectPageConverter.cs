using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.SitLib.AsyncUtil
{
	/// <summary>
	/// Convert IAsyncObject paging T to IAsyncObject paging K
	/// </summary>
	public class AsyncObjectPageConverter<T>: AsyncObjectPageConverter<T,T> where T: class
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AsyncObjectPageConverter(IAsyncObject<IEnumerable<T>> pas): base(pas, t => t) { }

		/// <summary>
		/// Constructor
		/// </summary>
		public AsyncObjectPageConverter(IAsyncObject<ICollection<T>> pas): base(pas, t => t) { }

	}

	/// <summary>
	/// Convert IAsyncObject paging T to IAsyncObject paging K
	/// </summary>
	public class AsyncObjectPageConverter<T, K>: IAsyncObject<K> where K: class
	{
		/// <summary>
		/// Convert ICollection paging to IEnumerable
		/// </summary>
		private class AsyncAdapter: IAsyncObject<IEnumerable<T>>
		{
			IAsyncObject<ICollection<T>> input;

			public AsyncAdapter(IAsyncObject<ICollection<T>> input)
			{
				this.input = input;
			}

			public bool MoreDataAvailable => input.MoreDataAvailable;

			public void Abort(IAsyncResult iar)
			{
				input.Abort(iar);
			}

			public IAsyncResult Begin(AsyncCallback callback, object state)
			{
				return input.Begin(callback, state);
			}

			public IEnumerable<T> End(IAsyncResult iar)
			{
				return input.End(iar);
			}

		}

		/// <summary>
		/// IAsyncResult implementation for paging type conversion
		/// </summary>
		private class AsyncResult: AsyncYieldResult<IEnumerable<T>>
		{
			private IAsyncObject<IEnumerable<T>> pas = null;

			/// <summary>
			/// Create a direct wrapper
			/// </summary>
			public AsyncResult(T o, AsyncCallback callback, object state): base(callback, state)
			{
				// A single element is wrapped as a completed one-item page, so Begin can serve
				// buffered items without any I/O.
				Result = new T[] { o };
				// Completes synchronously inside the constructor, so a callback runs before Begin
				// returns.
				OnComplete(true);
			}

			/// <summary>
			/// Create AsyncYield wrapper
			/// </summary>
			public AsyncResult(IAsyncObject<IEnumerable<T>> pas, AsyncCallback callback, object state): base(callback, state)
			{
				this.pas = pas;
				Init();
			}

			/// <summary>
			/// IAsyncResult implementation
			/// </summary>
			protected override System.Collections.Generic.IEnumerable<object> CreateEnum()
			{
				var iar = pas.Begin(OnAsyncEnd, null);
				if (WaitRequired(pas.Abort, iar))
					yield return null;
				Result = pas.End(iar);

				OnComplete();

				yield break;
			}

		}

		/// <summary>
		/// Input type
		/// </summary>
		private IAsyncObject<IEnumerable<T>> pas;

		/// <summary>
		/// Paging enumerator
		/// </summary>
		private IEnumerator<T> page = null;

		/// <summary>
		/// Conversion delegate
		/// </summary>
		private Converter<T,K> conv;

		/// <summary>
		/// pageChanged tells End whether the last Begin fetched a new page or served one item from
		/// the current page; one instance must not interleave Begin/End pairs.
		/// </summary>
		private bool pageChanged = true;
		private bool moreDataAvailable = true;

		/// <summary>
		/// Constructor
		/// </summary>
		public AsyncObjectPageConverter(IAsyncObject<IEnumerable<T>> pas, Converter<T,K> conv)
		{
			this.pas = pas;
			this.conv = conv;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public AsyncObjectPageConverter(IAsyncObject<ICollection<T>> pas, Converter<T,K> conv)
		{
			this.pas = new AsyncAdapter(pas);
			this.conv = conv;
		}

		/// <summary>
		/// Begin async operation
		/// </summary>
		public IAsyncResult Begin(AsyncCallback callback, object state)
		{
			// Serves the next item of the buffered page while one is left; otherwise fetches the
			// next page.
			if (page != null && page.MoveNext())
			{
				pageChanged = false;
				return new AsyncResult(page.Current, callback, state);
			}
			else
			{
				pageChanged = true;
				return new AsyncResult(pas, callback, state);
			}
		}

		/// <summary>
		/// Read async result
		/// </summary>
		/// <exception cref="AsyncResultException">User method exception raised</exception>
		public K End(IAsyncResult iar)
		{
			if (iar == null)
				throw new ArgumentNullException(nameof(iar));
			var ar = iar as AsyncResult;
			if (ar == null)
				throw new ArgumentOutOfRangeException(nameof(iar), iar.GetType(), null);
			
			try
			{
				ar.Wait();

				if (ar.AsyncException != null)
					throw new AsyncResultException(ar.AsyncException);

				if (pageChanged)
				{
					// The first item of a new page is returned now; the rest are served by later
					// Begin calls.
					page = ar.Result?.GetEnumerator();
					if (page != null && page.MoveNext())
						return conv(page.Current);
					else if (!pas.MoreDataAvailable)
					{
						moreDataAvailable = false;
						return null;
					}
				}
				else
					return conv(ar.Result.First());
			}
			finally
			{
				// The result is closed even when End throws.
				ar.Close();
			}
			
			return null;
		}

		/// <summary>
		/// Abort async operation
		/// </summary>
		public void Abort(IAsyncResult iar)
		{
			if (iar == null)
				throw new ArgumentNullException(nameof(iar));
			var ar = iar as AsyncResult;
			if (!(iar is AsyncResult))
				throw new ArgumentOutOfRangeException(nameof(iar), iar.GetType(), null);
			ar.Abort();
		}

		/// <summary>
		/// IAsyncObject implementation
		/// </summary>
		public bool MoreDataAvailable => moreDataAvailable;

	}

}
