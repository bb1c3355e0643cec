/*
 * Lets a non-generic ArrayList take every item of a generic sequence, appended one at a time in
 * enumeration order.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.ADA.Common
{
	public static class ArrayListExtensions
	{
		public static void AddRange<T>(this ArrayList list, ICollection<T> collection)
		{
			foreach (T item in collection)
			{
				list.Add(item);
			}
		}

		public static void AddRange<T>(this ArrayList list, IEnumerable<T> collection)
		{
			foreach (T item in collection)
			{
				list.Add(item);
			}
		}
	}
}
