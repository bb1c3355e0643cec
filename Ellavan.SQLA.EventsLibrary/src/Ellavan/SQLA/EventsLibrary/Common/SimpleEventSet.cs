/*
 * Wraps one SQL event with a fixed trace position; GetEvents yields that event once with a count
 * of 1, the same event-to-count shape DictionaryEventSet returns.
 */
using System.Collections.Generic;

namespace Ellavan.SQLA.EventsLibrary.Common
{
	public class SimpleEventSet : IEventSet
	{
		private readonly SqlEvent _event;
		private readonly TracePosition _position;

		public SimpleEventSet(SqlEvent sqlEvent, TracePosition position)
		{
			_event = sqlEvent;
			_position = position;
		}


		public TracePosition Position => _position;

		public IEnumerable<KeyValuePair<SqlEvent, int>> GetEvents()
		{
			yield return new KeyValuePair<SqlEvent, int>(_event, 1);
		}

    }
}
