/*
 * Returns the array's entries in order on each Next call, then keeps repeating the last one.
 */
using System.Linq;


namespace Ellavan.Common.Powershell
{
	internal class Prime
	{
		private static int[] list;

		private int first;

		public int Next()
		{
			if (first < list.Length)
			{
				return list[first++];
			}
			return list.Last();
		}
	}
}
