using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{
	/// <summary>
	/// Provides service records filtering based on user-provided function.
	/// </summary>
	public class FilteringLogger : ILogger, ILoggerReader
	{
		#region local variables
		readonly ILogger logger;
		readonly Func<ServiceRecord, bool> isFiltered;
		readonly Action<ServiceRecord> formatError;
		#endregion

		#region constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="FilteringLogger"/> class.
		/// </summary>
		/// <param name="filter">The function to decide whether to log current record of not.</param>
		/// <param name="logger">The destination backing logger.</param>
		public FilteringLogger(Func<ServiceRecord, bool> filter, Action<ServiceRecord> formatError, ILogger logger)
		{
			this.logger = logger;
			this.isFiltered = filter;
			this.formatError = formatError;
		}
		#endregion

		#region ILogger implementation
		/// <summary>
		/// Logs given service record using internal logger if user-provided function returns false.
		/// </summary>
		/// <param name="record">Service message to log.</param>
		public void LogRecord(ServiceRecord record)
		{
			// The formatter runs before the filter, so the filter sees the adjusted record, and it
			// runs even for records that are then dropped.
			if (formatError != null)
			{
				formatError(record);
			}

			// The filter is required; a null filter throws here. A true result means the record is
			// dropped.
			if (!isFiltered(record))
			{
				logger.LogRecord(record);
			}
		}

		/// <summary>
		/// Log the specified records.
		/// </summary>
		/// <param name="records">Service messages to log.</param>
		public void LogRecords(IEnumerable<ServiceRecord> records)
		{
			// Each record goes through the formatter and filter individually and is forwarded one
			// at a time rather than as a batch.
			foreach (var record in records)
			{
				LogRecord(record);
			}
		}

		/// <summary>
		/// Returns all available service records.
		/// </summary>
		public IEnumerable<ServiceRecord> GetRecords()
		{
			return GetRecords(record => true);
		}

		/// <summary>
		/// Returns service records, filtered by provided function.
		/// </summary>
		public IEnumerable<ServiceRecord> GetRecords(Func<ServiceRecord, bool> filter)
		{
			// Reading requires the wrapped logger to also implement ILoggerReader; otherwise this
			// cast throws InvalidCastException.
			return ((ILoggerReader)logger).GetRecords(filter);
		}
		#endregion
	}
}
