/*
 * Builds small fixed arrays of key-value pairs: an empty one, or one that holds a single given
 * pair.
 */
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.Upload.Importer.Farm
{
	internal static class KeyValuePairHelper
	{
		internal static IEnumerable<KeyValuePair<T, K>> CreateEmpty<T, K>()
		{
			// Returns a new zero-length array on each call.
			return new KeyValuePair<T, K>[0];
		}

		private static IEnumerable<KeyValuePair<T, K>> CreateSingle<T, K>(KeyValuePair<T, K> pair)
		{
			KeyValuePair<T, K>[] result = new KeyValuePair<T, K>[1];
			result[0] = pair;
			return result;
		}
	}
}
