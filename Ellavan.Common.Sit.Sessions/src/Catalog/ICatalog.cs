/*
 * Generic keyed catalog contract: an exposed item map plus key-based creation and deletion.
 */
using System.Collections.Generic;


namespace Ellavan.Common.Sit.Sessions.Catalog
{
	public interface ICatalog<TKey, TItem>
	{
		IDictionary<TKey, TItem> Items { get; }
		void Delete(TKey key);
		TItem Create(TKey key);
	}
}
