using System;

namespace Ellavan.Common.SitLib.AsyncUtil
{
	/// <summary>
	/// Type conversion for IAsyncObject
	/// </summary>
	/// <typeparam name="T">Input type</typeparam>
	/// <typeparam name="K">Output type</typeparam>
	public class AsyncObjectConverter<T,K>: AsyncObjectBase<K>, IAsyncObject<K> where K: class
	{
		/// <summary>
		/// IAsyncResult implementation for type conversion
		/// </summary>
		private class AsyncResult: AsyncYieldResult<K>
		{
			private AsyncObjectConverter<T,K> instance;

			/// <summary>
			/// Constructor
			/// </summary>
			public AsyncResult(AsyncObjectConverter<T,K> instance, AsyncCallback callback, object state): base(callback, state)
			{
				this.instance = instance;
				Init();
			}

			/// <summary>
			/// IAsyncResult implementation
			/// </summary>
			protected override System.Collections.Generic.IEnumerable<object> CreateEnum()
			{
				// Repeats the inner operation until both its result and the converted value are
				// non-null, or until the inner object reports no more data; it only stops otherwise
				// on an exception.
				while (true)
				{
					var iar = instance.pas.Begin(OnAsyncEnd, null);
					// The inner object's own Abort is registered, so aborting this result aborts
					// the pending inner call.
					if (WaitRequired(instance.pas.Abort, iar))
						yield return null;
					var res = instance.pas.End(iar);
					if (res != null)
					{
						var newRes = instance.conv(res);
						if (newRes != null)
						{
							base.Result = newRes;
							break;
						}
					}
					if (!instance.pas.MoreDataAvailable)
						break;
				}

				// Completion is signalled from inside the enumerator, after Result has been set.
				base.OnComplete();

				yield break;
			}

		}

		private IAsyncObject<T> pas;
		private Converter<T,K> conv;

		/// <summary>
		/// Constructor
		/// </summary>
		public AsyncObjectConverter(IAsyncObject<T> pas, Converter<T,K> conv)
		{
			this.pas = pas;
			this.conv = conv;
		}

		/// <summary>
		/// Begin async operation
		/// </summary>
		public IAsyncResult Begin(AsyncCallback callback, object state)
		{
			return new AsyncResult(this, callback, state);
		}

		/// <summary>
		/// Read async result
		/// </summary>
		/// <exception cref="AsyncResultException">User method exception raised</exception>
		public K End(IAsyncResult iar)
		{
			return End<AsyncResult>(iar);
		}

		/// <summary>
		/// Abort async operation
		/// </summary>
		public void Abort(IAsyncResult iar)
		{
			Abort<AsyncResult>(iar);
		}

		/// <summary>
		/// IAsyncObject implementation
		/// </summary>
		public bool MoreDataAvailable => pas.MoreDataAvailable;

	}

}
