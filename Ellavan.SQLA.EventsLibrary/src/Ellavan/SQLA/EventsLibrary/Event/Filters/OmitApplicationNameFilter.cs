/*
 * Reports a non-null event whose ApplicationName matches ApplicationName under
 * OmitsHelper.FilterNullOmitValue; a null event gives false.
 */
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Library.Helpers;

namespace Ellavan.SQLA.EventsLibrary.Event.Filters
{
	public class OmitApplicationNameFilter : IEventFilter
	{
		public string ApplicationName { get; set; }

		public bool FilterEvent(SqlEvent sqlEvent)
		{
			return sqlEvent != null
				   && OmitsHelper.FilterNullOmitValue(sqlEvent.ApplicationName, ApplicationName);
		}
	}
}
