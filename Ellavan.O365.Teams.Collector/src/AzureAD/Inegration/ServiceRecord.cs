/*
 * Holds one status entry taken from the service: a message, a source, a severity, an error code
 * and a registration time. Every text field starts empty except Source, which stays null until
 * set, and Registered defaults to the UTC time of construction.
 */
using System;

namespace Ellavan.O365.Teams.Collector.AzureAD.Inegration
{
	public class ServiceRecord
	{
		/// <summary>
		/// Flags lets severities be combined, so one record can hold, for example, Warning | Error,
		/// which is 0x6.
		/// </summary>
		[Flags]
		public enum Status
		{
			Information = 0x1,
			Warning = 0x2,
			Error = 0x4,
			CriticalError = 0x8
		}

		private string source;
		private string message = string.Empty;
		private Status statusValue = Status.Information;
		private DateTime registered = DateTime.UtcNow;
		private string errorCode = string.Empty;

		public ServiceRecord()
		{
		}

		public string Message
		{
			get => this.message;
			set => this.message = value;
		}
		public Status StatusValue
		{
			get => this.statusValue;
			set => this.statusValue = value;
		}
		public string Source
		{
			get => this.source;
			set => this.source = value;
		}

		public DateTime Registered
		{
			get => this.registered;
			set => this.registered = value;
		}

		public string ErrorCode
		{
			get => this.errorCode;
			set => this.errorCode = value;
		}
	}
}
