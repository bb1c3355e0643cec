/*
 * Drops Azure AD changes that were written more than a fixed span before a start time, and streams
 * the remaining changes lazily.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
	public class DateTimeAzureAdChangeFilter : IFilter<AzureAdChange>
	{
		public DateTimeAzureAdChangeFilter(DateTime start, TimeSpan finalTime)
		{
			_start = start;
			_timerSpan = finalTime;
		}

		public void Dispose()
		{
			;
		}

		public IEnumerable<AzureAdChange> Filter(IEnumerable<AzureAdChange> items)
		{
			foreach (var item in items)
			{
				if (Filter(item))
				{
					continue;
				}
				yield return item;
			}
		}

		public bool Filter(AzureAdChange item)
		{
			// The difference is negative for changes written after the start, so those are always
			// kept. For example, with a start of 12:00 and a span of 1h, a change written at 10:30
			// gives 1:30 and is dropped.
			var diff = _start - item.TimeWrittenInfo.TimeWritten;
			if (diff > _timerSpan)
			{
				return true;
			}
			return false;
		}

		private readonly TimeSpan _timerSpan;
		private readonly DateTime _start;
	}
}
