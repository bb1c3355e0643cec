/*
 * Accepts a change once the deadline, in UTC, is later than the change time plus the allowed clock
 * skew, and traces each decision when tracing is enabled.
 */
using System;

using Ellavan.ADA.Common;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;

internal sealed class TimeWindowFilter : IFilter<ADChangeElem>
{
	public TimeWindowFilter(TimeSpan maxClockSkew, DateTime deadlineTime, bool traceEnabled = true)
	{
		_maxClockSkew = maxClockSkew;
		_deadlineTime = deadlineTime;
		_traceEnabled = traceEnabled;
	}

	public bool Filter(ADChangeElem change)
	{
		// Times of Unspecified kind are used as they are and compared as if already UTC; all
		// others are converted.
		DateTime changeTime = change.when.Kind == DateTimeKind.Unspecified ? change.when : change.when.ToUniversalTime();
		// For example, with a 12:00 deadline and a 5 min skew, a change at 11:50 gives 11:55 and
		// passes. One at 11:57 gives 12:02 and is rejected, and an exact tie is rejected too.
		if (_deadlineTime.ToUniversalTime() > changeTime + _maxClockSkew)
		{
			if (_traceEnabled)
			{
				TraceHelper.TraceVerbose("Use Change with Deadline Time: " +
					DateTimeFunctions.DateTimeToUtcUnderscoreString(_deadlineTime) +
					" Tail: " + string.Format("{0}\t{1}", change.when.Kind, DateTimeFunctions.DateTimeToUnderscoreString(change.when)) +
					string.Format(" timespan: {0} ", _maxClockSkew) +
					StringResources.GetString(-1000466274) + change.ToLongString());
			}
			return true;
		}

		if (_traceEnabled)
		{
			TraceHelper.TraceVerbose("Use Change with Deadline Time: " +
				DateTimeFunctions.DateTimeToUtcUnderscoreString(_deadlineTime) +
				" Tail: " + string.Format(StringResources.GetString(-1000466569), change.when.Kind, DateTimeFunctions.DateTimeToUnderscoreString(change.when)) +
				string.Format(" timespan: {0} ", _maxClockSkew) +
				StringResources.GetString(-1000466648) + change.ToLongString());
		}
		return false;
	}

	private readonly bool _traceEnabled;
	private readonly TimeSpan _maxClockSkew;
	private readonly DateTime _deadlineTime;
}
