// Lost type of this fork of Ellavan.ADA.StorageAuditConfiguration (the Deprecated folder), the same as
// 025's StateInTimeConfiguration (written there from its callers), here over this fork's StateInTimeState.
using System.Collections.Generic;
using System.Text;

namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration
{
	/// <summary>
	/// The long-term and database container lists shared by the stored state and the update
	/// command; the lists are filled in place, never replaced.
	/// </summary>
	public class StateInTimeConfiguration
	{
		private readonly List<StateInTimeContainerInfo> longTermContainers = new List<StateInTimeContainerInfo>();
		private readonly List<StateInTimeContainerInfo> databaseContainers = new List<StateInTimeContainerInfo>();

		public List<StateInTimeContainerInfo> LongTermContainers => longTermContainers;
		public List<StateInTimeContainerInfo> DatabaseContainers => databaseContainers;

		public override string ToString()
		{
			var result = new StringBuilder();
			result.AppendLine("LongTermContainers:");
			LongTermContainers.ForEach(x => result.AppendLine(x.ToString()));
			result.AppendLine("DatabaseContainers:");
			DatabaseContainers.ForEach(x => result.AppendLine(x.ToString()));
			return result.ToString();
		}
	}
}
