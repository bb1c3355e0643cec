/*
 * A filter contract: one method that returns a bool for a given SqlEvent.
 */
namespace Ellavan.SQLA.EventsLibrary.Event.Filters
{
    public interface IEventFilter
    {
        bool FilterEvent(Common.SqlEvent sqlEvent);
    }
}
