/*
 * Holds two container lists, long-term storage and database, and prints them for tracing under two
 * header lines taken from resource fields.
 */
using System.Collections.Generic;
using System.Text;

namespace Ellavan.O365.ExchangeOnline.StateInTime.Synchronization
{
	public class StateInTimeConfiguration
	{
		private readonly List<StateInTimeContainerInfo> _longTermStorageContainers = new List<StateInTimeContainerInfo>();
		private readonly List<StateInTimeContainerInfo> _databaseContainers = new List<StateInTimeContainerInfo>();

		public StateInTimeConfiguration() { }

		/// <summary>
		/// The getters return the same list instance every time, so callers add and remove entries
		/// directly on it.
		/// </summary>
		public List<StateInTimeContainerInfo> LongTermContainers { get { return _longTermStorageContainers; } }
		public List<StateInTimeContainerInfo> DatabaseContainers { get { return _databaseContainers; } }

		public override string ToString()
		{
			var builder = new StringBuilder();
			builder.AppendLine(RestStore3.RestStore4.ConnectionHandler.uo);
			LongTermContainers.ForEach(item => builder.AppendLine(item.ToString()));
			builder.AppendLine(RestStore3.RestStore4.ConnectionHandler.up);
			DatabaseContainers.ForEach(item => builder.AppendLine(item.ToString()));
			return builder.ToString();
		}
	}
}
