/*
 * Writes log records to an event-log writer. AppendRecord drops records below Info and, for the
 * rest, takes the lock, prepends the configured extended strings to the record's parameters, maps
 * the level to an EventLogEntryType and writes the event. A failed write is logged through the
 * class logger and rethrown only when ThrowExceptions is true. Flush and Dispose do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using ILog = Common.Logging.ILog;
using LogManager = Common.Logging.LogManager;

namespace Ellavan.Spa.Core.Logging
{
    public sealed class EventLogAdapter : IDataSetWriter<LogEventInfo>, IDisposable
    {
        private static readonly ILog _log = LogManager.GetCurrentClassLogger();

        private readonly IEventLogWriter m_source;
        private readonly ICollection<string> _insertionString;
        /// <summary>
        /// The same lock guards the ExtendedString getter and setter and the prepend-and-write step
        /// in AppendRecord, so an assignment from another thread cannot change the list while a
        /// record is being built.
        /// </summary>
        private readonly ILockPolicy _lockPolicy;
        private readonly int _sinsertionStringCount;
        /// <summary>
        /// Volatile, so a change made on one thread is seen by other threads without taking the
        /// lock.
        /// </summary>
        private volatile bool _throwExceptions;

        public EventLogAdapter( 
            IEventLogWriter source, 
            ILockPolicy lockPolicy,
            params string[] extendedStrings)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (extendedStrings == null)
				throw new ArgumentNullException("extendedStrings");

			m_source = source;
			_lockPolicy = lockPolicy;
			// The array is copied into a list so that the ExtendedString setter can replace the
			// contents in place through Assign.
			_insertionString = new List<string>(extendedStrings);
			_sinsertionStringCount = extendedStrings.Length;
			_throwExceptions = false;
		}

		public bool ThrowExceptions
		{
			get { return _throwExceptions; }
			set { _throwExceptions = value; }
		}

		public IEnumerable<string> ExtendedString
		{
			get
			{
                // Returns a copy taken under the lock, so callers can enumerate it outside the lock.
                return _lockPolicy.ExecuteWithLock(() => new List<string>(_insertionString));
			}
            set
            {
                _lockPolicy.ExecuteWithLock(() =>
                {
                    _insertionString.Assign(value);
                });
            }
		}
		public void AppendRecord(LogEventInfo record)
		{
			if (record == null) 
				throw new ArgumentNullException("record");
			
			// Trace, Debug and None records return here without taking the lock.
			if (ShouldWriteEvent(record.Level))
			{
				using (new AutoLock(_lockPolicy))
				{
                    // Changes the caller's record in place before writing, so passing the same
                    // record twice prepends the extended strings twice.
                    AddAdditionalInfoToRecord(record);
					try
					{
						// The record's parameters, now headed by the extended strings, become the
						// event's insertion strings.
						m_source.WriteEvent((long)record.Id, record.Category, ConvertLogLevelToEventLogLevel(record.Level), record.Parameters.ToArray());
					}
					catch (Exception e)
					{
						var msg = string.Format(CultureInfo.InvariantCulture, "Cannot write event to Event Log. Details: {0}", LogUtils.GetString(record));
                        _log.Error(msg, e);
                        // A bare throw rethrows the original exception with its stack trace; when
                        // ThrowExceptions is false, the failure is only logged.
                        if (ThrowExceptions)
                            throw;
					}					
				}
			}
		}

        private void AddAdditionalInfoToRecord(LogEventInfo record)
        {
            string info;

            // Uses the current list, so strings assigned later through ExtendedString are added.
            if (_insertionString.Count > 0)
            {
                int i = 0;
                foreach (var eachinfo in _insertionString)
                {
                    info = eachinfo;
                    // Inserting at a rising index keeps the strings in order at the front:
                    // extended strings ["A","B"] and parameters ["x"] give ["A","B","x"].
                    record.Parameters.Insert(i, info);
                    i++;
                }
            }
        }
        private static bool ShouldWriteEvent(LogEventLevel level)
		{
			switch (level)
			{
				case LogEventLevel.Info:
				case LogEventLevel.Warn:
				case LogEventLevel.Error:
				case LogEventLevel.Fatal:
					return true;
			}

			return false;
        }

        public void Flush()
        {
        }
        public void Dispose()
        {
        }
        /// <summary>
        /// Within AppendRecord only Info, Warn, Error and Fatal get this far, so the Trace and
        /// Debug cases apply only to other callers; None and any unlisted value become Information.
        /// </summary>
        private static EventLogEntryType ConvertLogLevelToEventLogLevel(LogEventLevel level)
		{
			switch (level)
			{
				case LogEventLevel.Trace:
				case LogEventLevel.Debug:
				case LogEventLevel.Info:
					return EventLogEntryType.Information;
				case LogEventLevel.Warn:
					return EventLogEntryType.Warning;
				case LogEventLevel.Error:
				case LogEventLevel.Fatal:
					return EventLogEntryType.Error;
			}

			return EventLogEntryType.Information;
		}
    }
}
