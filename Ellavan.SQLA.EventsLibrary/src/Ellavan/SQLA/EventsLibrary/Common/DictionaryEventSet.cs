/*
 * Counts occurrences of SQL events, merging events that the supplied comparer calls equal, and
 * keeps the time of the most recent AddEvent call as the set's time and position.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Ellavan.SQLA.EventsLibrary.Common
{
	public class DictionaryEventSet : IEventSet
	{
		private readonly IDictionary<SqlEvent, int> _eventSet;
		private DateTime _setTime;


		/// <summary>An empty set with no time yet (MergeEventBuffer's old set).</summary>
		public DictionaryEventSet(IEqualityComparer<SqlEvent> evComparer)
			: this(evComparer, DateTime.MinValue)
		{
		}

		public DictionaryEventSet(IEqualityComparer<SqlEvent> evComparer, DateTime setTime)
		{
			_eventSet = new Dictionary<SqlEvent, int>(evComparer);
			_setTime = setTime;
		}

		public IEnumerable<KeyValuePair<SqlEvent, int>> GetEvents() 
		{
			foreach (var sqlEvent in _eventSet)
			{
				yield return sqlEvent;
			}
		}

		public bool IsEmpty 
		{
			get
			{
				// With no events this is true; with events it is still true if the set time is
				// DateTime.MinValue, which happens only when the last AddEvent passed MinValue.
				return _eventSet.Any() ? _setTime == DateTime.MinValue : true;
			}
		}

		public DateTime SetTime => _setTime;

		/// <summary>
		/// The offset part of the position is always 0.
		/// </summary>
		public TracePosition Position => new TracePosition(_setTime, 0);

		public void AddEvent(SqlEvent ev, DateTime evTime)
		{
			if (_eventSet.ContainsKey(ev))
				_eventSet[ev]++;
			else
				_eventSet.Add(ev, 1);

			// Overwritten, not maximized: adding an event with an earlier time moves SetTime back.
			_setTime = evTime;
		}
	}
}
