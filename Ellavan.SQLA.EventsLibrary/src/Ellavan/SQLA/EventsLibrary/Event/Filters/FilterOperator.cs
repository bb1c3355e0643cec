/*
 * Two logical operators, AND valued 1 and OR valued 2.
 */
using SqlEvent = Ellavan.SQLA.EventsLibrary.Common.SqlEvent;

namespace Ellavan.SQLA.EventsLibrary.Event.Filters
{
    public enum FilterOperator
    {
        AND = 1,
        OR = 2
    }
}
