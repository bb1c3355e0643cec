/*
 * A keyed catalog that exposes its items dictionary and creates or deletes an item by key.
 */
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.Catalog
{
	internal interface ICatalog<TKey, TItem>
	{
		IDictionary<TKey, TItem> Items
		{
			get;
		}

		void Delete(TKey key);

		TItem Create(TKey key);
	}
}
