/*
 * Passes an event only when OmitsHelper.FilterNullOmitValue reports no match for each of three
 * pairs: database, parent and object name against DbName, SchemaName and TableName.
 */
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Library.Helpers;

namespace Ellavan.SQLA.EventsLibrary.Event.Filters
{
	public class IncludeReadAccessFilter : IEventFilter
	{
		public string DbName { get; set; }
		public string SchemaName { get; set; }
		public string TableName { get; set; }

		public bool FilterEvent(SqlEvent sqlEvent)
		{
			return true
				   && !OmitsHelper.FilterNullOmitValue(sqlEvent.DatabaseName, DbName)
				   && !OmitsHelper.FilterNullOmitValue(sqlEvent.ParentName, SchemaName)
				   && !OmitsHelper.FilterNullOmitValue(sqlEvent.ObjectName, TableName);
		}
	}
}
