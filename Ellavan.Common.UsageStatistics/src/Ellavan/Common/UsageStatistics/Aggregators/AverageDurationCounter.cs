using System;
using System.Diagnostics;

namespace Ellavan.Common.UsageStatistics.Aggregators
{
	#region Using directives

	

	#endregion
	/// <summary>
	/// Counter that can provide average duration using push strategy.
	/// </summary>
	[DebuggerDisplay("Avg.Duration={_total}/{_count}")]
    [Serializable]
	public class AverageDurationCounter : IUsageStatisticCounter<TimeSpan>
	{
		private int _count;
		private TimeSpan _total = TimeSpan.Zero;

		/// <summary>
		/// Gets the counter value.
		/// </summary>
		/// <value>The counter value.</value>
		public TimeSpan CounterValue
		{
			get
			{
				// With no pushes the average would divide by zero, so an empty counter reports
				// zero instead.
				if (_count == 0)
					return TimeSpan.Zero;

				// Average in milliseconds, for example 300 ms total over 3 pushes gives 100 ms.
				return TimeSpan.FromMilliseconds(_total.TotalMilliseconds / _count);
			}
		}

		/// <summary>
		/// Pushes the specified value.
		/// </summary>
		/// <param name="value">Duration of the operation.</param>
		public void Push(TimeSpan value)
		{
			_total += value;
			_count++;
		}

	}
}
