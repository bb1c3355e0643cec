/*
 * Drops any event equal to one that passed within the throttling period and forwards the rest to a
 * wrapped writer. Each event that passes is remembered, as a copy, with the UTC time it passed.
 * Before each check, entries older than the period are removed. Equality comes from LogEventInfo,
 * so Id, Level, Category and every parameter in order must match.
 */
using Ellavan.Spa.Common.Data;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ellavan.Spa.Common.Core.Logging
{
	/// <summary>
	/// Prevents sending duplicates of messages within specified time interval
	/// </summary>
	public class EventWriterThrottlingByTimeDecorator : IDataSetWriter<LogEventInfo>
	{
        #region Constructors

	    public EventWriterThrottlingByTimeDecorator(IDataSetWriter<LogEventInfo> target, TimeSpan throttlingPeriod)
		{
			_target = target;
			_throttlingPeriod = throttlingPeriod;
			_log = new Dictionary<LogEventInfo, DateTime>();
		}

        #endregion

        /// <summary>
        /// Appends the record.
        /// </summary>
        /// <param name="record">The event.</param>
        public void AppendRecord(LogEventInfo record)
        {
            var currentDateTime = GetCurrentDateTime();

            // Expiry runs before the lookup, so an entry that is old enough is already gone when
            // the event is checked.
            ForgetExpiredRecords(currentDateTime);
            
			if (_log.ContainsKey(record))
			{
				// A dropped duplicate does not refresh the stored time, so the window runs from
				// the first pass. With a 10 s period, an event at 0 s passes, repeats at 5 s and 9
				// s are dropped, and one at 11 s passes again.
				return;
			}
            
            // A copy is stored so that later changes to the caller's parameters cannot change the
            // key's hash inside the dictionary.
            _log.Add(new LogEventInfo(record), currentDateTime);
            _target.AppendRecord(record);
        }

		public void Dispose()
		{
			_target.Dispose();
		}

		public void Flush()
		{
			_target.Flush();
		}

	    private void ForgetExpiredRecords(DateTime currentDateTime)
	    {
	        var logsToForget = from rec in _log
	                           where currentDateTime - rec.Value > _throttlingPeriod
	                           select rec.Key;

	        // ToList fixes the keys first, because the dictionary cannot be changed while the
	        // query is enumerating it.
	        foreach (var log in logsToForget.ToList())
	        {
	            _log.Remove(log);
	        }
	    }

	    /// <summary>
	    /// Virtual, so a subclass can supply the clock.
	    /// </summary>
	    protected virtual DateTime GetCurrentDateTime()
	    {
	        return DateTime.UtcNow;
	    }

        #region Private fields

	    private readonly IDictionary<LogEventInfo, DateTime> _log;
		private readonly IDataSetWriter<LogEventInfo> _target;
		private readonly TimeSpan _throttlingPeriod;

        #endregion
    }
}
