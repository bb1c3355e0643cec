namespace Ellavan.Auditing.Services
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Allows to filter items by unique key.
	/// </summary>
	/// <typeparam name="TItem">Item type.</typeparam>
	/// <typeparam name="TKey">Unique item field.</typeparam>
	public class UniqueFilter<TItem, TKey> : IFilter<TItem>, IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UniqueFilter{TItem,TKey}"/> class.
		/// </summary>
		/// <param name="keySelector">A function to extract unique key from item.</param>
		public UniqueFilter(Func<TItem, TKey> keySelector)
		{
			this.keySelector = keySelector;
		}

		#region IFilter<TItem> Members

		/// <summary>
		/// Synchronized only covers building the query; the lazy Where runs when enumerated,
		/// outside the lock.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public IEnumerable<TItem> Filter(IEnumerable<TItem> items)
		{
			return items.Where(this.FilterItem);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool Filter(TItem item)
		{
			return this.HandleItem(item);
		}
		#endregion

		private bool HandleItem(TItem item)
		{
			// The set only keeps added keys, so the first item with a key passes and later
			// duplicates are filtered.
			var itemKey = this.keySelector(item);
			return !this.existKeys.Add(itemKey);
		}

		#region IDisposable Members

		/// <summary>
		/// After Dispose the set is null, so further filtering throws.
		/// </summary>
		public void Dispose()
		{
			this.existKeys?.Clear();
			this.existKeys = null;
		}
		#endregion

		private readonly Func<TItem, TKey> keySelector;
		private HashSet<TKey> existKeys = new HashSet<TKey>();

		private bool FilterItem(TItem item)
		{
			return !this.HandleItem(item);
		}
	}
}
