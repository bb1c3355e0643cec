/*
 * Turns a params argument list into an IEnumerable<T>.
 */
using System.Linq;
using System.Collections.Generic;

namespace Ellavan.Common.Sit
{
	public static class EnumerableHelper
	{
		/// <summary>
		/// With no arguments this yields an empty sequence.
		/// </summary>
		public static IEnumerable<T> Create<T>(params T[] instances)
		{
			return instances.AsEnumerable();
		}
	}
}
