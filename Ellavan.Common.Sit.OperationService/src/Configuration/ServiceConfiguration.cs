/*
 * Bundles an enabled flag, a ThreadPolicy, schedule options and two retry settings, one for aborts
 * and one for failures, into an immutable value. Equality, hashing and the text form all walk
 * those five values in the same order, delegating to each options object's own Equals, GetHashCode
 * and ToString.
 */
using System.Text;
using System.Collections.Generic;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;

namespace Ellavan.Common.Sit.OperationService.Configuration
{
	public class ServiceConfiguration
	{
		private readonly bool enabled;
		private readonly ThreadPolicy threadPolicy;
		private readonly Configuration.Schedule.ScheduleOptions scheduleOptions;
		private readonly Configuration.Retry.RetryOptions onAbortRetryOptions;
		private readonly Configuration.Retry.RetryOptions onFailedRetryOptions;

		/// <summary>
		/// None of the arguments is checked, so any options value may be null, and the members
		/// below cope with that through EqualityComparer and StringBuilder.
		/// </summary>
		public ServiceConfiguration(bool enabled, ThreadPolicy threadPolicy, Configuration.Schedule.ScheduleOptions scheduleOptions, Configuration.Retry.RetryOptions onAbortRetryOptions, Configuration.Retry.RetryOptions onFailedRetryOptions)
		{
			this.enabled = enabled;
			this.threadPolicy = threadPolicy;
			this.scheduleOptions = scheduleOptions;
			this.onAbortRetryOptions = onAbortRetryOptions;
			this.onFailedRetryOptions = onFailedRetryOptions;
			this.scheduleOptions = scheduleOptions;
		}

		public bool Enabled { get { return enabled; } }

		public ThreadPolicy ThreadPolicy { get { return threadPolicy; } }

		public Configuration.Schedule.ScheduleOptions ScheduleOptions { get { return scheduleOptions; } }

		public Configuration.Retry.RetryOptions OnAbortRetryOptions { get { return onAbortRetryOptions; } }

		public Configuration.Retry.RetryOptions OnFailedRetryOptions { get { return onFailedRetryOptions; } }

		public override bool Equals(object obj)
		{
			var configuration = obj as ServiceConfiguration;
			// EqualityComparer<T>.Default treats two nulls as equal and a null against an instance
			// as unequal before calling the options' own Equals, so configurations with the same
			// missing options still compare equal.
			return
				(configuration != null)
				&& (this.Enabled == configuration.Enabled)
				&& (this.ThreadPolicy == configuration.ThreadPolicy)
				&& (EqualityComparer<ScheduleOptions>.Default.Equals(this.ScheduleOptions, configuration.ScheduleOptions))
				&& (EqualityComparer<Configuration.Retry.RetryOptions>.Default.Equals(this.OnAbortRetryOptions, configuration.OnAbortRetryOptions))
				&& (EqualityComparer<Configuration.Retry.RetryOptions>.Default.Equals(this.OnFailedRetryOptions, configuration.OnFailedRetryOptions));
		}

		public override int GetHashCode()
		{
			var hashCode = -1519147678;

			hashCode = (hashCode + this.Enabled.GetHashCode()) * -1521134295;
			hashCode = (hashCode + this.ThreadPolicy.GetHashCode()) * -1521134295;
			// A null options value hashes to 0 through EqualityComparer<T>.Default, so null fields
			// still produce a stable hash.
			hashCode = (hashCode + EqualityComparer<ScheduleOptions>.Default.GetHashCode(this.ScheduleOptions)) * -1521134295;
			hashCode = (hashCode + EqualityComparer<Configuration.Retry.RetryOptions>.Default.GetHashCode(this.OnAbortRetryOptions)) * -1521134295;
			hashCode = hashCode + EqualityComparer<Configuration.Retry.RetryOptions>.Default.GetHashCode(this.OnFailedRetryOptions);

			return hashCode;
		}

		public override string ToString()
		{
			var stringBuilder = new StringBuilder("ServiceConfiguration");

			// Nested options print through their own ToString, so a NoScheduleOptions with
			// ForceFirst false shows as "ScheduleOptions: none { ForceFirst: False, }, ", while a
			// null value appends nothing and leaves "ScheduleOptions: , ".
			return stringBuilder.Append(" { ").Append("Enabled").Append(": ").Append(this.Enabled).Append(", ")
				.Append("ThreadPolicy").Append(": ").Append(this.ThreadPolicy).Append(", ")
				.Append("ScheduleOptions").Append(": ").Append(this.ScheduleOptions).Append(", ")
				.Append("OnAbortRetryOptions").Append(": ").Append(this.OnAbortRetryOptions).Append(", ")
				.Append("OnFailedRetryOptions").Append(": ").Append(this.OnFailedRetryOptions).Append(", ")
				.Append('}').ToString();
		}
	}
}
