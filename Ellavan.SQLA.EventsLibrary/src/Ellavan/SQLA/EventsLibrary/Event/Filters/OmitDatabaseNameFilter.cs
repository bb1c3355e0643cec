/*
 * Reports a non-null event whose DatabaseName matches DatabaseName under
 * OmitsHelper.FilterNullOmitValue; a null event gives false.
 */
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Library.Helpers;

namespace Ellavan.SQLA.EventsLibrary.Event.Filters
{
	public class OmitDatabaseNameFilter : IEventFilter
	{
		public string DatabaseName { get; set; }

		public bool FilterEvent(SqlEvent sqlEvent)
		{
			return sqlEvent != null
				   && OmitsHelper.FilterNullOmitValue(sqlEvent.DatabaseName, DatabaseName);
		}
	}
}
