/*
 * Carries a listing time range. The bounds start at DateTime.MinValue and DateTime.MaxValue, so a
 * bound that is never set leaves that side of the range open.
 */
using System;
using Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport;

internal sealed class TimeRangeCommand : CommonCommand
{
	private DateTime timeIntervalStart = DateTime.MinValue;
	private DateTime timeIntervalEnd = DateTime.MaxValue;

	public TimeRangeCommand()
	{
	}

	public DateTime GetLowerBound()
	{
		return this.timeIntervalStart;
	}

	public void SetLowerBound(DateTime val)
	{
		this.timeIntervalStart = val;
	}

	public DateTime GetUpperBound()
	{
		return this.timeIntervalEnd;
	}

	public void SetUpperBound(DateTime val)
	{
		this.timeIntervalEnd = val;
	}
}
