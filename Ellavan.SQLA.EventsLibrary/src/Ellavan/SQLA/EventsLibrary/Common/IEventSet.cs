/*
 * Events each paired with an int, plus one trace position.
 */
using System.Collections.Generic;

namespace Ellavan.SQLA.EventsLibrary.Common
{
    public interface IEventSet
    {
        IEnumerable<KeyValuePair<SqlEvent, int>> GetEvents();
        TracePosition Position { get; }
    }
}
