/*
 * Combines child filters with AND or OR, checking them in order and stopping at the first result
 * that decides the outcome.
 */
using System.Collections.Generic;
using Ellavan.SQLA.EventsLibrary.Common;

namespace Ellavan.SQLA.EventsLibrary.Event.Filters
{
	public class MultipleEventFilter : IEventFilter
	{
		protected readonly IEnumerable<IEventFilter> Filters;
		protected readonly FilterOperator FilterOperator;

		public MultipleEventFilter(IEnumerable<IEventFilter> filters, FilterOperator filterOperator)
		{
			Filters = filters;
			FilterOperator = filterOperator;
		}

		public bool FilterEvent(SqlEvent sqlEvent)
		{
			// Starts at true for AND and false otherwise, so an empty filter list yields true
			// under AND and false under OR, and any other operator value yields false.
			var exitResult = FilterOperator == FilterOperator.AND;
			foreach (var filter in Filters)
			{
				var filtered = filter.FilterEvent(sqlEvent);
				switch (FilterOperator)
				{
					case FilterOperator.OR:
					{
						exitResult |= filtered;
						if (filtered)
						{
							return exitResult;
						}

						break;
					}
					case FilterOperator.AND:
					{
						exitResult &= filtered;
						if (!filtered)
						{
							return exitResult;
						}

						break;
					}
				}
			}

			return exitResult;
		}
	}
}
