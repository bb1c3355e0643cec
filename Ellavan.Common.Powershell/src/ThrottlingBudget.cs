/*
 * Pairs a current Value with its Limit; the parser fills both from text like 3/18.
 */
namespace Ellavan.Common.Powershell
{
	public class ThrottlingBudget
	{
		private int val;

		private int limit;

		public int Value
		{
			get
			{
				return val;
			}
			set
			{
				val = value;
			}
		}

		public int Limit
		{
			get
			{
				return limit;
			}
			set
			{
				limit = value;
			}
		}
	}
}
