/*
 * Describes a schedule that repeats at a positive Period with a day start time above zero,
 * reported under the class name "daily". The base ScheduleOptions builds the text form and calls
 * FillAdditionalProperties here to add the two fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;

namespace Ellavan.Common.Sit.OperationService.Configuration.Schedule
{
	[DataContract(Name = "DailyScheduleOptions", Namespace = "sqla")]
	public sealed class DailyScheduleOptions : ScheduleOptions
	{
		public DailyScheduleOptions(TimeSpan period, TimeSpan dayStartTime, bool forceFirst)
			: base(forceFirst)
		{
			if (period <= TimeSpan.Zero)
			{
				throw new ArgumentException(string.Format("Period cannot be less than or equal to {1}. Specified period: {0}.", period, TimeSpan.Zero), "period");
			}
			// A dayStartTime of exactly zero (midnight) also throws, so the smallest accepted
			// start is one tick past zero.
			if (dayStartTime <= TimeSpan.Zero)
			{
				throw new ArgumentException(string.Format("Start of day {0} cannot be less than or equal to {1}.", dayStartTime, TimeSpan.Zero), "dayStartTime");
			}
			this.Period = period;
			this.DayStartTime = dayStartTime;
		}

		public override string ClassName
		{
			get { return "daily"; }
		}

		[DataMember(Name = "Period")]
		public TimeSpan Period { get; private set; }

		[DataMember(Name = "DayStartTime")]
		public TimeSpan DayStartTime { get; private set; }

		public override bool Equals(object obj)
		{
			var options = obj as DailyScheduleOptions;

			return
				(options != null)
				&& (this.Period.Equals(options.Period))
				&& (this.DayStartTime.Equals(options.DayStartTime));
		}

		public override int GetHashCode()
		{
			var hashCode = -762615164;

			hashCode = (hashCode + EqualityComparer<TimeSpan>.Default.GetHashCode(Period)) * -1521134295;
			hashCode = hashCode + EqualityComparer<TimeSpan>.Default.GetHashCode(DayStartTime);

			return hashCode;
		}

		public override void FillAdditionalProperties(StringBuilder builder)
		{
			// Each pair ends with ", " because the base appends the closing brace next, giving for
			// example "daily { ForceFirst: False, Period: 01:00:00, DayStartTime: 06:00:00, }".
			builder.Append("Period").Append(": ").Append(this.Period).Append(", ")
				.Append("DayStartTime").Append(": ").Append(this.DayStartTime).Append(", ");
		}
	}
}
