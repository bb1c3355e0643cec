using System;

namespace Ellavan.Common.Sit.Storage.Adapter
{
	/// <summary>
	///     <para>Represents the data storage adapter.</para>
	/// </summary>
	/// <typeparam name="T1">Type of the stored object.</typeparam>
	/// <typeparam name="T2">Type to convert.</typeparam>
	public class StorageConverterAdapter<T1, T2> : IStorage<T2>
	{
		private readonly Func<T1, T2> _forwardConverter;
		private readonly Func<T1, T2, T1> _backwardConverter;
		private readonly IStorage<T1> _storage;

		/// <summary>
		///     <para>Initializes the data storage adapter.</para>
		/// </summary>
		/// <exception cref="System.ArgumentNullException">storage.</exception>
		/// <param name="storage">The data storage instance.</param>
		/// <param name="forwardConverter">The forward converter method, which converts <typeparamref name="T1" /> to <typeparamref name="T2" />.</param>
		/// <param name="backwardConverter">
		///     The backward converter method, which converts <typeparamref name="T2" /> to <typeparamref name="T1" />, can use old
		///     <typeparamref name="T1" /> value as a
		///     second parameter.
		/// </param>
		public StorageConverterAdapter(
			IStorage<T1> storage,
			Func<T1, T2> forwardConverter,
			Func<T1, T2, T1> backwardConverter)
		{
			if (storage == null)
				throw new ArgumentNullException("storage");

			if (forwardConverter == null)
				throw new ArgumentNullException("forwardConverter");

			if (backwardConverter == null)
				throw new ArgumentNullException("backwardConverter");

			_storage = storage;
			_forwardConverter = forwardConverter;
			_backwardConverter = backwardConverter;
		}

		/// <summary>
		///     <para>
		///         Gets the object from the data storage.
		///     </para>
		/// </summary>
		/// <returns>Converted instance.</returns>
		public T2 Load()
		{
			// The forward converter gets whatever the storage returns, including null or default.
			return _forwardConverter(_storage.Load());
		}

		/// <summary>
		///     <para>
		///         Saves the converted instance to the data storage.
		///     </para>
		/// </summary>
		/// <param name="instance">Object that will be converted and saved to storage.</param>
		public void Save(T2 instance)
		{
			// Save loads the current stored value first so the backward converter can merge into
			// it; each save therefore costs a load, and the load must work even before the first
			// save.
			_storage.Save(_backwardConverter(_storage.Load(), instance));
		}
	}
}
