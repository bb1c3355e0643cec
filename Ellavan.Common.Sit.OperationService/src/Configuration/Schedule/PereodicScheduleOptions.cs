/*
 * Describes a schedule that repeats at one positive Period, named "periodic". The constructor
 * validates the period, and the base class turns it into text through FillAdditionalProperties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;

namespace Ellavan.Common.Sit.OperationService.Configuration.Schedule
{
	[DataContract(Name = "PereodicScheduleOptions", Namespace = "sqla")]
	public sealed class PereodicScheduleOptions : ScheduleOptions
	{
		public PereodicScheduleOptions(TimeSpan period, bool forceFirst)
			: base(forceFirst)
		{
			if (period <= TimeSpan.Zero)
			{
				throw new ArgumentException(string.Format("Period cannot be less than or equal to {1}. Specified period: {0}.", period, TimeSpan.Zero), "period");
			}
			this.Period = period;
		}

		public override string ClassName
		{
			get { return "periodic"; }
		}

		[DataMember(Name = "Period")]
		public TimeSpan Period { get; private set; }

		public override bool Equals(object obj)
		{
			var options = obj as PereodicScheduleOptions;

			return
				(options != null)
				&& (this.Period.Equals(options.Period));
		}

		public override int GetHashCode()
		{
			// The hash is the seed plus the Period's hash, with no multiply step since only one
			// field takes part, matching Equals, which compares just Period.
			var hashCode = -228481590;

			hashCode = hashCode + EqualityComparer<TimeSpan>.Default.GetHashCode(Period);
			return hashCode;
		}

		/// <summary>
		/// Yields text like "periodic { ForceFirst: True, Period: 00:05:00, }".
		/// </summary>
		public override void FillAdditionalProperties(StringBuilder builder)
		{
			builder.Append("Period").Append(": ").Append(Period).Append(", ");
		}
	}
}
