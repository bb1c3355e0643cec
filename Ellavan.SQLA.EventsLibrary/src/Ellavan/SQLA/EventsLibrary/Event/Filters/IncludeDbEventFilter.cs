/*
 * Passes an event only when OmitsHelper.FilterNullOmitValue reports no match between its
 * DatabaseName and DbName.
 */
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Library.Helpers;

namespace Ellavan.SQLA.EventsLibrary.Event.Filters
{
	public class IncludeDbEventFilter : IEventFilter
	{
		public string DbName { get; set; }

		public bool FilterEvent(SqlEvent sqlEvent)
		{
			return true && !OmitsHelper.FilterNullOmitValue(sqlEvent.DatabaseName, DbName);
		}
	}
}
