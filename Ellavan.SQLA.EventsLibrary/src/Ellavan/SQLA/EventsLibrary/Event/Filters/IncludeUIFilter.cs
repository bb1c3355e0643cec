/*
 * Passes an event only when none of the OmitsHelper checks on application, login and host name
 * match the settings held in OmitValue.
 */
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Library.Helpers;

namespace Ellavan.SQLA.EventsLibrary.Event.Filters
{
	public class IncludeUIFilter : IEventFilter
	{
		public IOmitValue OmitValue { get; set; }

		public bool FilterEvent(SqlEvent sqlEvent)
		{
			// OmitValue must be set before this runs, because its members are read directly and a
			// null value throws.
			return true
				   && !OmitsHelper.FilterNullOmitValue(sqlEvent.ApplicationName, OmitValue.Application)
				   && !OmitsHelper.FilterWhoValue(sqlEvent.LoginName, OmitValue.Who)
				   && !OmitsHelper.FilterNullOmitValue(sqlEvent.HostName, OmitValue.Workstation);
		}
	}
}
