/*
 * Wraps another logger so that each record is normalised by LegacyMessageParser before it is
 * stored, while reads pass straight through to the wrapped logger. LogRecords sends every record
 * through LogRecord, so a batch is handled one record at a time.
 */
using System.Collections.Generic;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{
	public class LegacyLogger : ILogger, ILoggerReader
	{
		#region members
		private ILogger logger;
		private LegacyMessageParser messageFormatter = new LegacyMessageParser();
		#endregion

		#region constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="LegacyLogger"/> class.
		/// </summary>
		/// <param name="logger">original logger</param>
		public LegacyLogger(ILogger logger)
		{
			this.logger = logger;
		}
		#endregion

		#region ILogger members
		public void LogRecord(Ellavan.Auditing.Services.EllavanLogging.ServiceRecord record)
		{
			// The record is changed in place, and it is forwarded below whether or not parsing
			// succeeded.
			messageFormatter.TryParseRecord(record);
		    logger.LogRecord(record);
		}

		public void LogRecords(IEnumerable<Ellavan.Auditing.Services.EllavanLogging.ServiceRecord> records)
		{
			foreach (var record in records)
			{
				LogRecord(record);
			}
		}

		public IEnumerable<ServiceRecord> GetRecords()
		{
			return GetRecords(record => true);
		}

		public IEnumerable<Ellavan.Auditing.Services.EllavanLogging.ServiceRecord> GetRecords(System.Func<Ellavan.Auditing.Services.EllavanLogging.ServiceRecord, bool> filter)
		{
			// The wrapped logger must also implement ILoggerReader, otherwise this cast throws
			// InvalidCastException.
			return ((ILoggerReader)logger).GetRecords(filter);
		}
		#endregion
	}
}
