/*
 * Holds a fixed-interval retry setting, a positive Period and a MaxCount, as an immutable data
 * contract whose value equality, hash and text form all cover those two fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;

namespace Ellavan.Common.Sit.OperationService.Configuration.Retry
{
	[DataContract(Name = "PereodicRetryOptions", Namespace = "sqla")]
	public sealed class PereodicRetryOptions : RetryOptions
	{
		public PereodicRetryOptions(TimeSpan period, int maxCount)
		{
			// Zero or negative periods throw, and MaxCount is stored as given. Example:
			// TimeSpan.Zero gives "Period cannot be less than or equal to 00:00:00. Specified
			// period: 00:00:00.".
			if (period <= TimeSpan.Zero)
			{
				throw new ArgumentException(string.Format("Period cannot be less than or equal to {1}. Specified period: {0}.", period, TimeSpan.Zero), "period");
			}
			this.Period = period;
			this.MaxCount = maxCount;
		}

		[DataMember(Name = "MaxCount")]
		public int MaxCount { get; private set;	}

		[DataMember(Name = "Period")]
		public TimeSpan Period { get; private set; }

		public override bool Equals(object obj)
		{
			var options = obj as PereodicRetryOptions;

			return
				(options != null)
				&& (this.MaxCount == options.MaxCount)
				&& (this.Period.Equals(options.Period));
		}

		public override int GetHashCode()
		{
			var hashCode = 1861383322;

			hashCode = (hashCode + this.MaxCount.GetHashCode()) * -1521134295;
			hashCode = hashCode + EqualityComparer<TimeSpan>.Default.GetHashCode(Period);

			return hashCode;
		}

		public override string ToString()
		{
			var stringBuilder = new StringBuilder("{ Type: fixed");

			// With MaxCount 3 and Period 30 seconds this yields "{ Type: fixed, MaxCount: 3,
			// Period: 00:00:30, }", keeping a trailing comma before the brace.
			return stringBuilder.Append(", ")
				.Append("MaxCount").Append(": ").Append(this.MaxCount).Append(", ")
				.Append("Period").Append(": ").Append(this.Period).Append(", ").Append('}').ToString();
		}
	}
}
