/*
 * Holds a scaling retry setting: a multiplier given as a Numerator/Denominator pair, plus an
 * initial and a maximum period. The constructor rejects bad values up front and the properties are
 * then fixed, so Equals, GetHashCode and ToString all read the same four validated fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;

namespace Ellavan.Common.Sit.OperationService.Configuration.Retry
{
	[DataContract(Name = "ScalableRetryOptions", Namespace = "sqla")]
	public sealed class ScalableRetryOptions : RetryOptions
	{
		public ScalableRetryOptions(int numerator, int denominator, TimeSpan initialPeriod, TimeSpan maxPeriod)
		{
			if (numerator <= 0)
			{
				throw new ArgumentException(string.Format("Specified value of multiplier(numerator) {0} is invalid. It must be greater than zero.", numerator), "numerator");
			}
			if (denominator <= 0)
			{
				throw new ArgumentException(string.Format("Specified value of multiplier(denominator) {0} is invalid. It must be greater than zero.", denominator), "denominator");
			}
			// The error texts treat the pair as a multiplier, and requiring the numerator above
			// the denominator keeps that ratio above one: 3 and 2 give 1.5 and pass, while 2 and 2
			// or 2 and 3 throw. The sign checks run first, so a zero or negative part is reported
			// as such rather than as an ordering error.
			if (numerator <= denominator)
			{
				throw new ArgumentException(string.Format("Multiplier(numerator) {0} cannot be less than or equal to multiplier (denominator) {1}.", numerator, denominator));
			}
			// Each period is checked on its own against zero only.
			if (initialPeriod <= TimeSpan.Zero)
			{
				throw new ArgumentException(string.Format("Initial time period cannot be less than or equal to {1}. Specified initial time period: {0}.", initialPeriod, TimeSpan.Zero), "initialPeriod");
			}
			if (maxPeriod <= TimeSpan.Zero)
			{
				throw new ArgumentException(string.Format("Maximum time period cannot be less than or equal to {1}. Specified maximum time period: {0}.", maxPeriod, TimeSpan.Zero), "maxPeriod");
			}
			this.Numerator = numerator;
			this.Denominator = denominator;
			this.InitialPeriod = initialPeriod;
			this.MaxPeriod = maxPeriod;
		}

		[DataMember(Name = "Numerator")]
		public int Numerator { get; private set; }

		[DataMember(Name = "Denominator")]
		public int Denominator { get; private set; }

		[DataMember(Name = "InitialPeriod")]
		public TimeSpan InitialPeriod { get; private set; }

		[DataMember(Name = "MaxPeriod")]
		public TimeSpan MaxPeriod { get; private set; }

		public override bool Equals(object obj)
		{
			var options = obj as ScalableRetryOptions;

			return
				(options != null)
				&& (this.Numerator == options.Numerator)
				&& (this.Denominator == options.Denominator)
				&& (this.InitialPeriod.Equals(options.InitialPeriod))
				&& (this.MaxPeriod.Equals(options.MaxPeriod));
		}

		/// <summary>
		/// Each field's hash is added and then multiplied by the same constant in turn, so the
		/// result depends on field order, and instances that Equals treats as equal get equal
		/// hashes.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = 684333497;

			hashCode = (hashCode + this.Numerator.GetHashCode()) * -1521134295;
			hashCode = (hashCode + this.Denominator.GetHashCode()) * -1521134295;
			hashCode = (hashCode + EqualityComparer<TimeSpan>.Default.GetHashCode(InitialPeriod)) * -1521134295;
			hashCode = hashCode + EqualityComparer<TimeSpan>.Default.GetHashCode(MaxPeriod);

			return hashCode;
		}

		public override string ToString()
		{
			var stringBuilder = new StringBuilder("{ Type: scalable");

			return stringBuilder.Append(", ")
				.Append("Numerator").Append(": ").Append(this.Numerator).Append(", ")
				.Append("Denominator").Append(": ").Append(this.Denominator).Append(", ")
				.Append("InitialPeriod").Append(": ").Append(this.InitialPeriod).Append(", ")
				.Append("MaxPeriod").Append(": ").Append(this.MaxPeriod).Append(", ").Append('}').ToString();
		}
	}
}
