// Lost type of Ellavan.ADA.StorageAuditConfiguration, written from its callers (StateInTimeConfigurator, 024).
using System;
using System.Linq;

namespace Ellavan.ADA.StorageAuditConfiguration
{
	/// <summary>
	/// A pending update command for one audited system: its id, its name (Run or Stop) and the
	/// containers it asks for.
	/// </summary>
	public class StateInTimeCommandConfiguration : StateInTimeConfiguration
	{
		private Guid updateCommandIdentificator;
		private string commandName;

		public Guid UpdateCommandIdentificator { get => updateCommandIdentificator; set => updateCommandIdentificator = value; }
		public string CommandName { get => commandName; set => commandName = value; }

		/// <summary>
		/// Succeeds when the command's containers, long-term and database together, name exactly one
		/// container; otherwise containerId is Guid.Empty.
		/// </summary>
		public bool TryGetContainerId(out Guid containerId)
		{
			var ids = LongTermContainers.Concat(DatabaseContainers).Select(x => x.ContainerGuid).Distinct().ToList();
			containerId = ids.Count == 1 ? ids[0] : Guid.Empty;
			return ids.Count == 1;
		}
	}
}
