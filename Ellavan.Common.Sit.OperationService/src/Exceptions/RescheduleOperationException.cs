/*
 * An exception that carries a required ScheduleOptions value, aliased here as RescheduleOptions,
 * and formats its message through a resource string with Environment.NewLine as the first
 * argument.
 */
using System;
using System.Text;

namespace Ellavan.Common.Sit.OperationService.Exceptions
{
	using RescheduleOptions = Configuration.Schedule.ScheduleOptions;

	public class RescheduleOperationException : Exception
	{
		private readonly RescheduleOptions rescheduleOptions;

		public RescheduleOperationException(string message, RescheduleOptions rescheduleOptions)
			: base(GetMessage(message))
		{
			// The null check runs after the base constructor has already formatted the message,
			// and it throws ArgumentNullException instead of creating the exception.
			this.rescheduleOptions = rescheduleOptions ?? throw new ArgumentNullException("rescheduleOptions");
		}

		public RescheduleOperationException(string message, Exception exception, RescheduleOptions rescheduleOptions)
			: base(GetMessage(message), exception)
		{
			this.rescheduleOptions = rescheduleOptions ?? throw new ArgumentNullException("rescheduleOptions");
		}

		public RescheduleOptions RescheduleOptions
		{
			get { return rescheduleOptions; }
		}
		
		public override string ToString()
		{
			var stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(base.ToString());
			// Doubled braces in the format are literal, giving a line such as "{
			// RescheduleOptions: { periodic { ForceFirst: True, Period: 00:05:00, } } }".
			stringBuilder.AppendLine(string.Format("{{ {0}: {{ {1} }} }}", "RescheduleOptions", this.RescheduleOptions));

			return stringBuilder.ToString();
		}
		private static string GetMessage(string message)
		{
			return string.Format(Properties.Resources.RescheduleOperationExceptionMessageFormat, Environment.NewLine, message);
		}
	}
}
