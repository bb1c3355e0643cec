/*
 * Passes service records through an error filter, then traces and logs through an injected logger
 * each one that gets through; a per-instance lock serializes single and batch calls.
 */
using Ellavan.ADA.Common.Logging;
using Ellavan.Auditing.Services.EllavanLogging;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.ADA.Common.Audit
{
	public class AuditErrorHandler : IErrorHandler<ServiceRecord>
	{
		private IErrorFilter<ServiceRecord> filter;

		private ILogger logger;

		private object syncRoot = 1;

		public AuditErrorHandler(ILogger logger, IErrorFilter<ServiceRecord> filter)
		{
			this.logger = logger;
			this.filter = filter;
		}

		public void LogError(ServiceRecord error)
		{
			lock (syncRoot)
			{
				AddFormattedError(error);
			}
		}

		public void LogErrors(IEnumerable<ServiceRecord> errors)
		{
			lock (syncRoot)
			{
				foreach (ServiceRecord error in errors)
				{
					AddFormattedError(error);
				}
			}
		}

		protected void AddFormattedError(ServiceRecord error)
		{
			// A true result from the filter means the record is suppressed, so it is neither
			// traced nor logged.
			if (!filter.FilterError(error))
			{
				Trace.TraceInformation(ResourceStrings.GetString(-1403051240), new object[2] { error.Message, error.Location });
				logger.LogRecord(error);
			}
		}
	}
}
