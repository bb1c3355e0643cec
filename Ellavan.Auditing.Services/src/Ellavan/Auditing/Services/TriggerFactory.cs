namespace Ellavan.Auditing.Services
{
	using System;

	/// <summary> Provides methods for creation task triggers. </summary>
	public class TriggerFactory
	{
		/// <summary> Creates trigger for every X days. </summary>
		/// <param name="intervalDays"> Specifies days interval. </param>
		/// <param name="hoursPrecision"> Specifies task run precision in hours. </param>
		public ITrigger CreteEveryXDaysTrigger(uint intervalDays, int hoursPrecision)
		{
			// The precision is whole hours; the int goes in the hours slot of TimeSpan.
			return this.CreteEveryXDaysTrigger(intervalDays, new TimeSpan(0, hoursPrecision, 0, 0));
		}

		/// <summary> Creates trigger for every X days. Hours tolerance = 0.</summary>
		/// <param name="intervalDays"> Specifies days interval. </param>
		public ITrigger CreteEveryXDaysTrigger(uint intervalDays)
		{
			return this.CreteEveryXDaysTrigger(intervalDays, 0);
		}

		/// <summary> Creates trigger for every X days. </summary>
		/// <param name="intervalDays"> Specifies days interval. </param>
		/// <param name="precision"> Specifies task run precision. </param>
		public ITrigger CreteEveryXDaysTrigger(uint intervalDays, TimeSpan precision)
		{
			// Day counts above int.MaxValue are capped so the uint fits the TimeSpan constructor.
			int interval = intervalDays < int.MaxValue ? Convert.ToInt32(intervalDays) : int.MaxValue;

			// Large day counts exceed the TimeSpan range and make this constructor throw.
			TimeSpan value = new TimeSpan(interval, 0, 0, 0);

			return new EveryTimeIntervalTrigger(value, precision);
		}
	}
}
