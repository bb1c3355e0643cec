#define TRACE

namespace Ellavan.Auditing.Services
{
	using System;
	using System.Diagnostics;
	using Ellavan.Auditing.Services.EllaVanEventLog;
	using Ellavan.Auditing.Services.EllavanLogging;

	/// <summary>
	/// Logs throttling warnings in windows event log.
	/// </summary>
	public class SystemHealthEventThrottlingNotifier : IMessageThrottlingNotifier
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SystemHealthEventThrottlingNotifier"/> class.
		/// </summary>
		/// <param name="logSource">Source name to write logs with.</param>
		public SystemHealthEventThrottlingNotifier(string logSource)
		{
			this.logSource = logSource;
		}

		#region IMessageThrottlingNotifier Members

		/// <summary>
		/// Failures are traced and reported as false, so a broken event log never reaches the
		/// throttling caller.
		/// </summary>
		public bool TryNotify(ServiceRecord record)
		{
			try
			{
				WriteEvent(record);
				return true;
			}
			catch (Exception ex)
			{
				Trace.TraceError("Can't send system health record to syslog. Error {0}", ex.Message);
				return false;
			}
		}

		#endregion

		private void WriteEvent(ServiceRecord record)
		{
			// Only Warning maps to the warning event; every other status, including unknown ones,
			// is logged as a throttling error.
			var eventId = record.Status == Status.Warning
							  ? (int)SystemHealthLogEvents.ThrottlingWarning 
							  : (int)SystemHealthLogEvents.ThrottlingError;
			SystemHealthEventLogger.WriteEvent(this.logSource, (SystemHealthLogEvents)eventId, record.Message);
		}

		private readonly string logSource;
	}
}
