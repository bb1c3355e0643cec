// Lost type of Ellavan.ADA.StorageAuditConfiguration, written from its callers (StateInTimeConfigurator, 024).
using System.Collections.Generic;
using System.Text;

namespace Ellavan.ADA.StorageAuditConfiguration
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
