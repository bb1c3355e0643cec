/*
 * Creates an event cache over a persistent collection, using the given equality comparer for
 * events.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core
{
	public interface IEventCacheFactory
	{
		IEventCache<T> Create<T>(IPersistentCollection<T> collection, IEqualityComparer<T> comparer);
    }
}
