/*
 * Checks a SqlEvent's database, parent and object names against a configured database, schema and
 * table with OmitsHelper.FilterNullOmitValue, and combines the three answers into one decision.
 */
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Library.Helpers;

namespace Ellavan.SQLA.EventsLibrary.Event.Filters
{
    public class ExcludeReadAccessFilter : IEventFilter
    {
        private string _DbName;
        private string _SchemaName;
        private string _TableName;
        public string DbName { get { return _DbName; } set { _DbName = value; } }
        public string SchemaName { get { return _SchemaName; } set { _SchemaName = value; } }
        public string TableName { get { return _TableName; } set { _TableName = value; } }
        public bool FilterEvent(SqlEvent sqlEvent)
        {
            // The non-short-circuit | runs all three checks and returns true when any of them
            // returns true; DatabaseName pairs with DbName, ParentName with SchemaName and
            // ObjectName with TableName.
            return OmitsHelper.FilterNullOmitValue(sqlEvent.DatabaseName, DbName) |
                OmitsHelper.FilterNullOmitValue(sqlEvent.ParentName, SchemaName) |
                OmitsHelper.FilterNullOmitValue(sqlEvent.ObjectName, TableName);

        }
    }
}
