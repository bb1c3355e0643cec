/*
 * Resolves strings by integer id, returning a cached value when one exists and otherwise deferring
 * to the two-argument overload.
 */
using System.Collections.Concurrent;

internal static partial class StringResources
{
	private static readonly ConcurrentDictionary<int, string> cache = new ConcurrentDictionary<int, string>();

	internal static string Resolve(int id)
	{
		string value;
		if (cache.TryGetValue(id, out value))
			return value;

		return Resolve(id, true);
	}
}
