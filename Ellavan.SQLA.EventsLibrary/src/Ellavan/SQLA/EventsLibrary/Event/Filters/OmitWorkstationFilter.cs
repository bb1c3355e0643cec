/*
 * Reports a non-null event whose HostName matches Workstation under
 * OmitsHelper.FilterNotNullOmitValue; a null event gives false.
 */
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Library.Helpers;

namespace Ellavan.SQLA.EventsLibrary.Event.Filters
{
	public class OmitWorkstationFilter : IEventFilter
	{
		public string Workstation { get; set; }

		public bool FilterEvent(SqlEvent sqlEvent)
		{
			return sqlEvent != null
				   && OmitsHelper.FilterNotNullOmitValue(sqlEvent.HostName, Workstation);
		}
	}
}
