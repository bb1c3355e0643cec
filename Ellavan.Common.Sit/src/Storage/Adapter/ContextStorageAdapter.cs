using System;

namespace Ellavan.Common.Sit.Storage.Adapter
{
	/// <summary>
	///     <para>Represents the context data storage adapter.</para>
	/// </summary>
	/// <typeparam name="TContext">Type of the context.</typeparam>
	/// <typeparam name="T">Type of the stored object.</typeparam>
	public class ContextStorageAdapter<TContext, T> : IStorage<T>
	{
		/// <summary>
		/// The context is stored as given and may be null or default; only the storage is required.
		/// </summary>
		private readonly TContext _context;
		private readonly IStorage<TContext, T> _storage;

		/// <summary>
		///     <para>Initializes the data storage adapter.</para>
		/// </summary>
		/// <exception cref="System.ArgumentNullException">storage.</exception>
		/// <param name="storage">The data storage instance.</param>
		/// <param name="context">The context.</param>
		public ContextStorageAdapter(IStorage<TContext, T> storage, TContext context)
		{
			_context = context;

			if (storage == null)
				throw new ArgumentNullException("storage");

			_storage = storage;
		}

		/// <summary>
		///     <para>
		///         Gets the object from the data storage.
		///     </para>
		/// </summary>
		/// <returns>Object from storage.</returns>
		public T Load()
		{
			return _storage.Load(_context);
		}

		/// <summary>
		///     <para>
		///         Saves the object to the data storage.
		///     </para>
		/// </summary>
		/// <param name="instance">Object that will be saved to storage.</param>
		public void Save(T instance)
		{
			_storage.Save(_context, instance);
		}
	}
}
